/*
 * Adds or removes a list of flags on one controller chosen from the calling context. That is the
 * caller's own controller, or in hit callbacks the attacker's or the receiver's, depending on
 * applyOnCaller. The overload with a contact point forwards to the four-argument hit overload, and
 * the two-behaviour overload reroutes to the single-caller one.
 */
using Magic;
using System.Collections.Generic;
using UnityEngine;

public class AddFlagAction : OnHitAction
{
	public bool addFlags = true;
	public bool applyOnCaller = true;
	public List<Flag> flagsToAdd;

	void AddFlags(MagicCustomController controller)
	{
		if(addFlags)
		{
			if (controller != null)
				controller.AddFlags(flagsToAdd);
		}
		else
			controller?.RemoveFlags(flagsToAdd);
	}

	override public void Action(MonoBehaviour actionCaller)
	{
		MagicBehavior magicBehavior = actionCaller as MagicBehavior;
		if (magicBehavior && magicBehavior.controller)
			AddFlags(magicBehavior.controller);
	}

	override public void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
	{
		// When applyOnCaller is set, the attacking fight component's controller is used; otherwise
		// the damaged receiver's. A missing side gives null, which AddFlags skips in both modes.
		AddFlags(applyOnCaller ? atkCpt?.controller : receiver?.controller);
	}

	override public void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
	{
		Action(receiver, atkCpt, originalAttacker, collision2D);
	}

	override public void Action(MonoBehaviour receiver, MonoBehaviour giver)
	{
		Action(applyOnCaller ? giver : receiver);
	}


	/// <summary>
	/// A direction-only call changes no flags.
	/// </summary>
	override public void Action(Vector2 direction)
	{
	}
}
