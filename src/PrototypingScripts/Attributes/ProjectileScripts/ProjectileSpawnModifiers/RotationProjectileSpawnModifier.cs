/*
 * Makes the spawner face the way a newly spawned projectile faces. ModifyTrajectory must run
 * first, because AfterInitProj reads the spawner it stored.
 */
using Magic.GameplayT;
using UnityEngine;

public class RotateOwnerControllerTowardsDirProjectileSpawnModifier : ProjectileSpawnModifier
{
	MagicCustomController lastSpawner;
	public override void AfterInitProj(MagicCustomController projController)
	{
		if (lastSpawner.TryGetSpecificBehavior<BaseControllerMovement>(out var move))
		{
			move.SetRotationDirectTransform(projController.transform.rotation);
		}
	}

	public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
	{
		lastSpawner = spawner;
	}
}
