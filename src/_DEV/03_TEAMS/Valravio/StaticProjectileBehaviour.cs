/*
 * Extends projectile setup so the projectile keeps the orientation of its launch direction. After
 * the base initialisation, it rotates the whole controller to the direction's angle and passes the
 * direction to CheckYScale.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// Projectile oriented along its initial direction
/// </summary>
public class StaticProjectileBehaviour : ProjectileBehavior
{
	#region Methods

	public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk,
		Flag weaponUsed)
	{
		base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);

		controller.Transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(direction.normalized));
		CheckYScale(direction.normalized);
		// Resets the collider holder's local rotation after the root is turned, so the colliders
		// follow the root's rotation only.
		controller.allCollidersHandler.transform.localRotation = Quaternion.identity;
	}


	protected override void LinkAllDependencies()
	{
		base.LinkAllDependencies();
	}
	#endregion
}
