/*
 * Adds hit-specific entry points to GameAction: two abstract overloads that take the damage
 * receiver, attacker, original attacker and collision, plus a direction-only one. The generic
 * MonoBehaviour overloads are empty by default, so a subclass only reacts to them if it overrides
 * them.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.Events;

public abstract class OnHitAction : GameAction
{
	public abstract void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D);
    public abstract void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D , Vector2 contactPoint);

    public abstract void Action(Vector2 direction);

    public override void Action(MonoBehaviour actionCaller)
    {
    }

    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
    }

    public virtual void Action(MonoBehaviour caller, ContactPoint2D collision2D)
	{
	}
}
