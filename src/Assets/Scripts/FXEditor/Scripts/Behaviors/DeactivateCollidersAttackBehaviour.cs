/// <summary>
/// DeactivateCollidersAttackBehaviour
/// This behavior is used to activate the repuslor collider on the Fightcomponent of an Enemy

/// </summary>
using UnityEngine;

public class DeactivateCollidersAttackBehaviour : GenericAttackBehavior
{
    #region DeactivateCollidersAttackBehaviour

    /// <summary>
    /// Reference of all Enemies Colliders
    /// </summary>
    public BaseControllerMovement movement;
    /// <summary>
    /// Preferred for the repulsor switch; repulsorBehavior is only used when this reference is
    /// null.
    /// </summary>
    public OverlapRepulsorCollider repulsorCollider;
    public OverlapRepulsorBehaviour repulsorBehavior;
    

    #endregion


    #region MonoBehavior


    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (movement == null)
        {
            // Searched from the root of the controller's hierarchy, so components beside the
            // controller are found too; the ?. leaves the field null when there is no controller.
            movement = controller?.transform.root.GetComponentInChildren<BaseControllerMovement>();
        }
        if (repulsorCollider == null)
        {
            repulsorCollider = controller?.transform.root.GetComponentInChildren<OverlapRepulsorCollider>();
        }
        if (repulsorBehavior == null)
        {
            repulsorBehavior = controller?.transform.root.GetComponentInChildren<OverlapRepulsorBehaviour>();
        }
    }

    #region AttackHandling



    #region difinitiveAttackHandling

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        DeactivateCollidersAttackData thisData = data as DeactivateCollidersAttackData;
        // At start the in-window state is applied only if ExecuteAtStart is set; otherwise the
        // out-of-window state is applied.
        ActivateCollider(thisData, thisData.ExecuteAtStart);
    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        DeactivateCollidersAttackData thisData = data as DeactivateCollidersAttackData;
        ActivateCollider(thisData, true);
    }

    public override void OnAtkUpdateOutTiming(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdateOutTiming(atkTime, duration, data);
        DeactivateCollidersAttackData thisData = data as DeactivateCollidersAttackData;
        // Outside the timing window the opposite state is applied each frame.
        ActivateCollider(thisData, false);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        // Exit leaves the colliders in their out-of-window state.
        ActivateCollider(data as DeactivateCollidersAttackData, false);
    }
    public void ActivateCollider(DeactivateCollidersAttackData deactivateData, bool isInTime)
    {
        // Example: colliderActiveDuringTime false gives disabled colliders inside the window and
        // enabled ones outside it and after exit.
        bool target = isInTime ? deactivateData.colliderActiveDuringTime : !deactivateData.colliderActiveDuringTime;
        // targetColliders is a flags value, so both bits set switch both the physic and the
        // repulsor colliders.
        if (deactivateData.targetColliders.HasFlag(DeactivateCollidersAttackData.EColliderType.Physic))
        {
            movement.EnablePhysicCollider(target);
        }

        if (deactivateData.targetColliders.HasFlag(DeactivateCollidersAttackData.EColliderType.Repulsor))
        {
            if (repulsorCollider != null)
            {
                repulsorCollider.EnableCollider(target);

            } else
            {
                repulsorBehavior.EnableRepulsorCollider(target);

            }
        }
    }

    #endregion



    #endregion
    #endregion

}
