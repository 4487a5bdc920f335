/*
 * Asset that stores the can-move override value and creates the matching runtime modifier.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OverrideMovementProjectileModifier", menuName = "Magic Data/Projectiles/Modifiers/SetCanMove", order = 1)]
public class OverrideMovementProjectileModifierData : ProjectileModifierData
{
	public bool overrideCanMove;
	public override ProjectileModifier AcquireInstance(ProjectileBehavior behavior)
	{
		return new OverrideMovementProjectileModifier(behavior, this);
	}
}
