/*
 * Records which damage receivers the fight component's current attack reaches. Each attack start
 * clears the record, and each just-before-hit event stores the receiver as the latest and adds it
 * once to a list. Handlers are attached in OnEnableBehavior and removed in OnDisableBehavior, so
 * fightComponent must be linked before enabling.
 */
using System.Collections.Generic;
using LordaLio.DPoo;
using UnityEngine;

public class RegisterLastHitBehavior : MagicBehavior, IOnEnable, IOnDisable
{
	public ClassicFightComponent fightComponent;

	private DamageReceiver lastHitReceiver = null;

	/// <summary>
	/// Distinct receivers hit since the last attack start, in first-hit order. The property returns
	/// this same list, so callers see it change live.
	/// </summary>
	private List<DamageReceiver> lastestHitReceiver = new List<DamageReceiver>();

	public List<DamageReceiver> LastestHitReceiver => lastestHitReceiver;

	public DamageReceiver LastHitReceiver => lastHitReceiver;

	protected override void LinkAllDependencies()
	{
		if (fightComponent == null)
		{
			fightComponent = controller.GetComponentInChildren<ClassicFightComponent>();
		}
	}
	public void OnEnableBehavior()
	{
		fightComponent.OnAttackJustBeforeHitAction += OnAtkHit;
		fightComponent.OnAttackStart += OnAtkStart;
	}

	public void OnDisableBehavior()
	{
		fightComponent.OnAttackJustBeforeHitAction -= OnAtkHit;
		fightComponent.OnAttackStart -= OnAtkStart;
	}


	void OnAtkHit(DamageReceiver damageReceiver, FightCollider atkCollider)
	{
		lastHitReceiver = damageReceiver;
		// A receiver hit several times in one attack is listed once, but still becomes
		// lastHitReceiver each time.
		if (!lastestHitReceiver.Contains(damageReceiver))
			lastestHitReceiver.Add(damageReceiver);
	}

	void OnAtkStart()
	{
		lastestHitReceiver.Clear();
		lastHitReceiver = null;
	}
}
