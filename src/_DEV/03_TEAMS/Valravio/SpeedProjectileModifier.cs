/*
 * Sets the spawned projectile's movement multiplier once it is initialised, either to a fixed
 * value or to a random one drawn from a (min, max) range; it does not touch the trajectory.
 */
using UnityEngine;

public class SpeedProjectileModifier : ProjectileSpawnModifier
{
	public bool useRandomSpeedMultiplier;
	public Vector2 randomSpeedModifier;
	public float speedMultiplier = 1;

	public override void AfterInitProj(MagicCustomController ProjController)
	{
		// Unity null check: a missing or destroyed controller is skipped, as is one without a
		// BaseControllerMovement.
		if (!ProjController)
		{
			return;
		}
		if (ProjController.TryGetSpecificBehavior(out BaseControllerMovement movement))
		{
			if (useRandomSpeedMultiplier)
			{
				movement.GlobalMoveMultiplier = Random.Range(randomSpeedModifier.x, randomSpeedModifier.y);
				return;
			}
			movement.GlobalMoveMultiplier = speedMultiplier;
		}
	}

	public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
	{}
}
