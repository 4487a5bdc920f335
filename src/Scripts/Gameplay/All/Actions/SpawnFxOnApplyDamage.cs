/*
 * Spawns fxToSpawn when damage is applied, rotated so the effect's right axis points along the
 * collision's relative velocity. It spawns at the contact point when the collision has a collider,
 * and at the target controller's position otherwise. Hit callbacks reuse the receiver's movement
 * and animation components, while plain callers look these up on their controller. Direction-only
 * calls do nothing.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using MagicUI;
using MagicUI.Attacks;
using UnityEngine;

public class SpawnFxOnApplyDamage : OnApplyDamageAction
{
    public MagicAsset fxToSpawn;
    
    public override void Action(MonoBehaviour actionCaller)
    {
        // A default ContactPoint2D has no collider, so this spawns at the caller's controller
        // position.
        Action(actionCaller, default(ContactPoint2D));
    }
    
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        // Forwards to the contact point overload, using the collision's own point.
        Action(receiver, atkCpt, originalAttacker, collision2D, collision2D.point);
    }

    
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Vector2 point = receiver.controller.Transform.position;

        if (collision2D.collider != null)
        {
            point = contactPoint;
        }
        
        FxSpawner.SpawnFx(fxToSpawn, point, Quaternion.FromToRotation(Vector3.right, collision2D.relativeVelocity), true, 
            receiver.move, receiver.anim);
    }
    
    public override void Action(Vector2 direction)
    {
    }

    public override void Action(MonoBehaviour caller, ContactPoint2D collision2D)
    {
        MagicBehavior mb = (MagicBehavior)caller;
        if (mb)
        {
            Vector2 point = mb.controller.Transform.position;

            if (collision2D.collider != null)
            {
                point = collision2D.point;
            }

            ControllerMovement move = null;
            ControllerAnimation anim = null;
            mb.controller.TryGetSpecificBehavior(out move);
            mb.controller.TryGetSpecificBehavior(out anim);
        
            FxSpawner.SpawnFx(fxToSpawn, point, Quaternion.FromToRotation(Vector3.right, collision2D.relativeVelocity), true, 
                move, anim);
        }
    }
}
