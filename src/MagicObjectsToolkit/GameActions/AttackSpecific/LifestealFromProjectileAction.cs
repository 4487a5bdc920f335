/*
 * Heals the attacker behind a homing boomerang projectile when the projectile runs this action. It
 * casts the caller to the projectile, looks up the health manager on the attacker's controller,
 * and adds either a share of the damage dealt to the current hit target or a fixed amount. Both
 * values are read per attacker through HandleFloat.GetValue. If the caller is another type or has
 * no health manager, an error is logged and nothing is healed.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(menuName = "Magic/GameActions/Projectiles/LifestealFromProjectile", fileName = "LifestealFromProjectileAction")]
public class LifestealFromProjectileAction : GameAction
{
	public bool usePercent = true;
	public HandleFloat healPercent = new HandleFloat(0.2f,"Lifesteal Percent", typeof(LifestealFromProjectileAction));
	public HandleFloat fixedHealing = new HandleFloat(10f,"Lifesteal Fixed", typeof(LifestealFromProjectileAction));
	public override void Action(MonoBehaviour actionCaller)
	{
		HomingBoomerangProjectileBehaviour projectile = actionCaller as HomingBoomerangProjectileBehaviour;
		if (projectile == null)
		{
			MagicDebug.DebugLogError("Can't execute " + GetType() + " with an action caller not the type of HomingBoomerang");
			return;
		}
		ClassicHealthManager health = null;
		projectile.AttackerFightComp.controller.TryGetSpecificBehavior(out health);
		if(health == null)
		{
			MagicDebug.DebugLogError("Can't heal target with no HealthManager !",projectile);
			return;
		}
		float healAmount = 0f;
		if (usePercent)
		{
			// Percent mode scales the damage of the current hit: with damages 50 and a percent
			// value of 0.2, the attacker gets 10 health.
			healAmount = projectile.currentHittedTarget.damages * healPercent.GetValue(projectile.AttackerFightComp.controller);
		}
		else
		{
			healAmount = fixedHealing.GetValue(projectile.AttackerFightComp.controller);
		}
		health.AddHealth(healAmount, false,health.controller);
	}
}
