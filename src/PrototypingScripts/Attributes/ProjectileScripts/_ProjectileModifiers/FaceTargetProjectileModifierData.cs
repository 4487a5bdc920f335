/*
 * Asset settings for face-target modifiers, which reuse a face-target spawn modifier's direction
 * logic at runtime.
 */
using Magic.GameplayT;
using UnityEngine;

[CreateAssetMenu(fileName = "FaceTargetProjectileModifier", menuName = "Magic Data/Projectiles/Modifiers/FaceTarget", order = 1)]
public class FaceTargetProjectileModifierData : ProjectileModifierData
{
	/// <summary>
	/// If true, the owning attacker's targeting handler is used; otherwise the projectile's own
	/// handler is used.
	/// </summary>
	public bool useAttackerTargetingHandler;
	public bool doNotModifyIfNoTarget;
	public FaceTargetProjectileSpawnModifier faceTargetData;
	public override ProjectileModifier AcquireInstance(ProjectileBehavior behavior)
	{
		return new FaceTargetProjectileModifier(behavior, this);
	}
}
