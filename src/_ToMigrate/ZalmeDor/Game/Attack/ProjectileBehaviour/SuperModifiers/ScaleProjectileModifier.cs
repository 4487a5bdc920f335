using UnityEngine;

/// <summary>
/// Modifier to add a scale to a projectile.
/// </summary>
public class ScaleProjectileModifier : ProjectileSpawnModifier
{
    public Vector3 neededScale = Vector3.one;

    public override void AfterInitProj(MagicCustomController ProjController)
    {
        // Replaces whatever scale InitProjectile applied, including the spawner's projectile
        // scale.
        ProjController.Transform.localScale = neededScale;
    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {

    }
}
