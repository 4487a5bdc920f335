/*
 * Heals the attacker after a hit, by a share of the damage dealt, by a share of its own max life,
 * or by a fixed amount. The heal is deferred to the end of the frame so that the receiver's last
 * received damage has been set. The attacker must have a ClassicHealthManager; otherwise an error
 * is logged and nothing happens.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

public class LifeStealOnHitAction : OnHitAction
{
	[System.Serializable]
	public enum EBehaviour
	{
		DAMAGE,
		MAX_HP
	}
	public bool usePercent = true;
	public HandleFloat healPercent = new HandleFloat(.2f, "Lifesteal Percent", typeof(LifeStealOnHitAction));
	public HandleFloat fixedHealing = new HandleFloat(10, "Lifesteal Fixed", typeof(LifeStealOnHitAction));
	public bool roundToIntMaxOne = true;
	public EBehaviour lifeStealFrom;

	public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
	{
		ClassicHealthManager healthManager = null;

		// The healing goes to the attacker's controller, not to the receiver.
		atkCpt.controller.TryGetSpecificBehavior(out healthManager);

		if (healthManager == null)
		{
			MagicDebug.DebugLogError("Can't heal target with no HealthManage !", atkCpt);
			return;
		}
		/// Leave enough time for result calculus !
		MagicUtility.RunAtEndOfFrame(() =>
		{
			// The damage is read when the deferred call runs, not when Action is called.
			float lifeSteal = GetLifesteal(receiver.LastReceivedDamage, atkCpt.controller);
			healthManager.AddHealth(lifeSteal, false, atkCpt.controller);
		}
		);
	}

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver , atkCpt , originalAttacker , collision2D);
    }

    public override void Action(Vector2 direction)
	{
		MagicDebug.DebugLogError("Can't heal target with only direction action !");
	}

	public float GetLifesteal(float damage, MagicCustomController caster)
	{
		if (usePercent)
		{
			// healPercent is a percentage: 20 becomes 0.2, so 50 damage heals 10 with DAMAGE, and
			// a max life of 200 heals 40 with MAX_HP.
			float pourcentage = healPercent.GetValue(caster) /100;
			switch (lifeStealFrom)
			{
				case EBehaviour.DAMAGE:
					return damage * pourcentage;
				case EBehaviour.MAX_HP:
					ClassicHealthManager manager = null;
					caster.TryGetSpecificBehavior<ClassicHealthManager>(out manager);
					return manager.CurrentMaxLife * pourcentage;
				default:
					return 0;
			}

		}
		else
		{
			// A fixed heal ignores the damage dealt and lifeStealFrom.
			return fixedHealing.GetValue(caster);
		}
	}
}
