/*
 * Ejects a damaged target by handing this action's settings to the target's EjectionManager, which
 * performs the actual ejection. Each entry point first checks the activation handle when there is
 * an attacker, then the stun requirement, and then calls DirectEjection. With no attacker but a
 * collision, the hit entry point builds a direction from the contact point, keeps it pointing
 * upward and turns it away from nearby walls. This direction is stored in absoluteDir before
 * ejecting. After ejecting, the hit entry point adds torque and can restore one jump.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicVisual.Runtime.Visual.Animation;
using Magic.Packages.MagicVisual.VisualObject;
using Sirenix.OdinInspector;
using UnityEngine;

public class EjectOnApplyDamage : OnApplyDamageAction
{
    public enum DirectionType
    {
        AbsoluteDir,
        CenterToCenter
    }

    /// <summary>
    /// Evaluated against the attacker's controller, so the same asset can be switched on or off per
    /// attacker.
    /// </summary>
    public HandleBool active = new HandleBool(true, nameof(active), typeof(EjectOnApplyDamage));

    public DirectionType dirType = DirectionType.AbsoluteDir;

    public Vector2 absoluteDir = Vector2.right;

    public bool takeCasterCenter = true;
    public float distanceToPlayerCenter = 0;
    public bool onlyConsiderXForPlayerCenter = false;

    public float randomAngleOffset = 5;
    public float force = 10;
    public bool canCrossCaster = true;

    public float randomForceMultiplierOffset = 0.05f;
    public AnimationCurve forceCurve;

    public float duration = 1;
    [Tooltip("Freeze controller in air when he back down")]
    public float freezeOnBackDownDuration = 0;
    [Tooltip("Interupt current state and go to ejected state.")]
    public bool interuptCurrentAction = false;
    public int priority = 0;

    /// <summary>
    /// The remaining public fields are not read in this class; DirectEjection receives this action
    /// and has access to them.
    /// </summary>
    public string animToPlayOnEject = "";
    public bool takeRatioFromEjectionManager = true;
    public bool DirTypeAbsolute => dirType == DirectionType.AbsoluteDir;

    public bool forceDoubleJumpAvailableAfter = false;

    public bool ejectOnlyWhenStun = false;

    public float torqueToAdd;

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision)
    {
        Action(receiver, atkCpt, originalAttacker, collision, collision.point);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        // With no attacker, the activation handle is skipped and the action always proceeds.
        if (atkCpt && !active.GetValue(atkCpt.controller))
            return;

        // Returns true to block ejection; see CheckStunEjectionStatus for when that happens.
        if (CheckStunEjectionStatus(receiver.controller))
            return;

        if (receiver.ejectionManager)
        {
            if (atkCpt != null)
            {
                // With an attacker, the ejection direction is left to the ejection manager and the
                // collision data is not used.
                receiver.ejectionManager.DirectEjection(this, atkCpt, originalAttacker, interuptCurrentAction);
            }
            else
            {
                if (collision2D.otherCollider)
                {
                    // The computed direction overwrites the serialized absoluteDir field, so it
                    // stays on this action instance for any later call that reads it. Example:
                    // contact (3, 1) against a collider centred at (2.9, 0.5) gives (0.1, 0.5); x
                    // is then pushed to 1 and y stays 0.5.
                    absoluteDir = contactPoint - ((Vector2)collision2D.otherCollider.transform.position + collision2D.otherCollider.offset);

                    //push x value close to 0 to 1
                    if (Mathf.Abs(absoluteDir.x) < 0.2f)
                        absoluteDir.x = absoluteDir.x < 0 ? -1 : 1;

                    //if under platform inverse
                    absoluteDir.y = Mathf.Clamp(absoluteDir.y, 0.2f, 1);

                    //direct uturn and wall check tp
                    if (receiver.ejectionManager.patternDetector)
                    {
                        // If the sprite faces the same way the target would be pushed, the wall
                        // check looks in front, otherwise behind; a wall there reverses the
                        // horizontal push.
                        if (receiver.ejectionManager.patternDetector.uturn.GetSpriteDirection() == Mathf.Sign(absoluteDir.x))
                        {
                            if (receiver.ejectionManager.patternDetector.HasWallInFront(true, 2))
                                absoluteDir.x *= -1;
                        }
                        else
                        {
                            if (receiver.ejectionManager.patternDetector.HasWallInBack(true, 2))
                                absoluteDir.x *= -1;
                        }
                    }
                }

                receiver.ejectionManager.DirectEjection(this, atkCpt, originalAttacker, interuptCurrentAction);
            }
            // Torque and the jump reset apply on both branches, as long as the target has an
            // ejection manager.
            receiver.move.AddTorque(torqueToAdd);

            if (forceDoubleJumpAvailableAfter)
            {
                ClassicJumpHandler clh = null;
                // Sets the available jumps to exactly one, whatever the count was before.
                if (receiver.controller.TryGetSpecificBehavior<ClassicJumpHandler>(out clh))
                    clh.AvailableJumps = 1;
            }
        }
    }

    public override void Action(Vector2 direction)
    {
    }

    public override void Action(MonoBehaviour receiver)
    {
        if (receiver is MagicBehavior)
        {
            FightComponent fightComponent = null;

            DamageReceiver damageReceiver = null;
            if ((receiver as MagicBehavior).controller.TryGetSpecificBehavior<DamageReceiver>(out damageReceiver))
            {
                // Prefers the fight component that last hit this target; the controller's own
                // FightComponent is the fallback.
                fightComponent = damageReceiver.lastFightCollider ? damageReceiver.lastFightCollider.CurrentFightComponent : null;
            }
            if (fightComponent == null)
                (receiver as MagicBehavior).controller.TryGetSpecificBehavior<FightComponent>(out fightComponent);

            // The stun requirement is checked only when some fight component was found.
            if (fightComponent != null && CheckStunEjectionStatus((receiver as MagicBehavior).controller))
                return;

            EjectionManager eh = null;
            if ((receiver as MagicBehavior).controller.TryGetSpecificBehavior<EjectionManager>(out eh))
            {
                eh.DirectEjection(this, fightComponent, fightComponent?.controller, interuptCurrentAction);
            }
        }
    }

    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        // This overload expects the receiver to be the EjectionManager itself and the giver to be
        // a FightComponent. Without a fight component, it ejects with no activation or stun
        // checks.
        EjectionManager eh = receiver as EjectionManager;
        FightComponent fightComponent = giver as FightComponent;

        if (eh)
        {
            if (fightComponent)
            {
                if (!active.GetValue(fightComponent.controller))
                    return;

                if (CheckStunEjectionStatus(eh.controller))
                    return;
            }
            // No interrupt flag is passed here, unlike the other entry points.
            eh.DirectEjection(this, fightComponent, fightComponent?.controller);
        }
    }

    /// <summary>
    /// Blocks only when ejectOnlyWhenStun is set and the target has a StunHandler that is not
    /// stunned. A target without a StunHandler is never blocked.
    /// </summary>
    private bool CheckStunEjectionStatus(MagicCustomController controllerToTest)
    {
        StunHandler sh = null;
        if (ejectOnlyWhenStun && controllerToTest.TryGetSpecificBehavior<StunHandler>(out sh) && !sh.IsStun)
            return true;

        return false;
    }
}
