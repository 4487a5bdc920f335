/*
 * Keeps a projectile attached to and steered by its attacker. InitProjectile hands the attacker's
 * input handler, ShootTargetManager and UturnHandler to the rotation follower. It gives the
 * no-input destroyer the input and the attacker, then parents the projectile to the attacker with
 * unit scale and no local rotation. When the projectile is disabled, it detaches at the end of the
 * frame.
 */
using Magic.Helpers;
using UnityEngine;

public class ContinuousProjectileBehavior : ProjectileBehavior
{
    public FollowInputRotationBehavior followInputRotation;
    public ProjectileDestroyWhenNoInput destroyNoInput;

    private GenericInputHandler input;
    
    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);

        // Without an input handler none of the followers are wired, yet the projectile is still
        // parented below.
        if (attacker.controller.TryGetSpecificBehavior(out input))
        {
            followInputRotation.Input = input;

            ShootTargetManager target = null;
            if (attacker.controller.TryGetSpecificBehavior(out target))
            {
                followInputRotation.targetM = target;
            }

            UturnHandler uturn = null;
            if (attacker.controller.TryGetSpecificBehavior(out uturn))
            {
                followInputRotation.uturn = uturn;
            }

            if (destroyNoInput)
            {
                destroyNoInput.Input = input;
                destroyNoInput.Fight = attacker;
            }
        }

        // Scale and rotation are reset after parenting, so the result follows the attacker's
        // transform.
        controller.Transform.SetParent(attacker.controller.Transform);
        controller.Transform.localScale = Vector3.one;
        controller.Transform.localRotation = Quaternion.identity;
    }

    private void SetNoParent()
    {
        controller.Transform.SetParent(null);
        controller.Transform.localScale = Vector3.one;
        controller.Transform.localRotation = Quaternion.identity;
    }

    public void OnDisable()
    {
        // The detach is deferred to the end of the frame, so the projectile stays parented for the
        // rest of this frame.
        MagicUtility.RunAtEndOfFrame(SetNoParent);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (followInputRotation == null)
        {
            followInputRotation = controller.GetComponentInChildren<FollowInputRotationBehavior>();
        }
        if (destroyNoInput == null)
        {
            destroyNoInput = controller.GetComponentInChildren<ProjectileDestroyWhenNoInput>();
        }
    }
}
