/*
 * Triggers a stretch-and-squash effect on the hit controller, passing this action and a horizontal
 * direction sign to its StretchAndSquashVisualHandler. The caller-only overload always uses 1. The
 * receiver/giver overload uses the side the receiver is on relative to the giver. The damage
 * overloads use the negated contact normal. The direction-only overload does nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/GameActions/Visual/RotateOnHit", fileName = "RotateOnHit")]
public class RotateOnHitAction : OnHitAction
{
    public float duration = 0.35f;
    public AnimationCurve rotationChange;

    public override void Action(MonoBehaviour actionCaller)
	{
        if (actionCaller is MagicBehavior)
		{
            StretchAndSquashVisualHandler shakeComp = null;

            if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior<StretchAndSquashVisualHandler>(out shakeComp ))
			{
                shakeComp.ApplyEffect(this,1f);
            }
        }
	}
	public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
	{
		base.Action(receiver, giver);
        // Both sides must be MagicBehaviours because each controller is reached through that type.
        if (receiver is MagicBehavior && receiver != null && giver is MagicBehavior && giver != null)
		{
            StretchAndSquashVisualHandler shakeComp = null;

            if ((receiver as MagicBehavior).controller.TryGetSpecificBehavior<StretchAndSquashVisualHandler>(out shakeComp))
            {
				// Example: receiver at x 3 and giver at x 1 give Sign(2) = 1; Mathf.Sign also
				// returns 1 when both x positions are equal.
				shakeComp.ApplyEffect(this, Mathf.Sign(receiver.transform.position.x - giver.transform.position.x));
			}
        }
    }

	public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
	{
        StretchAndSquashVisualHandler shakeComp = null;
        if (receiver.controller.TryGetSpecificBehavior<StretchAndSquashVisualHandler>(out shakeComp))
        {
            // The collision normal is negated, so a normal with x = -1 yields direction 1.
            shakeComp.ApplyEffect(this, Mathf.Sign(-collision2D.normal.x));
        }
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        // The extra contact point is ignored; only the collision normal drives the direction.
        Action(receiver,atkCpt,originalAttacker,collision2D);
    }


    public override void Action(Vector2 direction)
	{
		
	}
}
