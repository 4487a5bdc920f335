/*
 * Turns a controller's physics collider, repulsor collider or both on or off, as chosen by the
 * colliders flags. The controller is taken directly from a MagicCustomController or from a
 * MagicBehavior's controller, and any other caller logs an error. For the repulsor, an
 * OverlapRepulsorCollider takes precedence over an OverlapRepulsorBehaviour.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class EnableCollidersAction : GameAction
{
    [Flags]
    [Serializable]
    public enum EColliders
    {
        /// <summary>
        /// These are bit flags, so 3 means Physic | Repulsor, and each flag is handled by its own
        /// check.
        /// </summary>
        Physic = 1 << 0,
        Repulsor = 1 << 1,
    }

    /// <summary>
    /// The default of false means the action disables the chosen colliders.
    /// </summary>
    public bool enable = false;
    public EColliders colliders = EColliders.Physic;

    public override void Action(MonoBehaviour actionCaller)
    {
        if(actionCaller is MagicCustomController mcc)
        {
            EnableCollidersForController(mcc);
        }
        else if(actionCaller is MagicBehavior mb)
        {
            EnableCollidersForController(mb.controller);
        }
        else
        {
            MagicDebug.DebugLogError($"{GetType()} need to be called from a MagicCustomController or a MagicBehavior. Called by {actionCaller?.name}", actionCaller);
        }
    }

    public void EnableCollidersForController(MagicCustomController controller)
    {
        if(controller == null)
            return;
        if(colliders.HasFlag(EColliders.Physic))
        {
            controller.TryGetSpecificBehavior<BaseControllerMovement>(out BaseControllerMovement baseControllerMovement);
            baseControllerMovement?.EnablePhysicCollider(enable);
        }
        if(colliders.HasFlag(EColliders.Repulsor))
        {
            if(controller.TryGetSpecificBehavior<OverlapRepulsorCollider>(out OverlapRepulsorCollider overlapRepulsorCollider))
                overlapRepulsorCollider?.EnableCollider(enable);
            else if(controller.TryGetSpecificBehavior<OverlapRepulsorBehaviour>(out OverlapRepulsorBehaviour overlapRepulsorBehaviour))
                overlapRepulsorBehaviour?.EnableRepulsorCollider(enable);
        }
    }
}
