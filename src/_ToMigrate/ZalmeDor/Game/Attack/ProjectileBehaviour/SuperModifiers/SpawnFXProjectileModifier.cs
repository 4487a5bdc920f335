using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// Modifier to spawn an FX when projectile is spawned.
/// </summary>
public class SpawnFXProjectileModifier : ProjectileSpawnModifier
{
    /// <summary> The FX to spawn. </summary>
    public MagicAsset toSpawn;

    /// <summary>
    /// Inherited method. Not implemented as this modifier doesn't need to interract with the projectile after init.
    /// </summary>
    /// <param name="ProjController">The projectile MagicCustomController.</param>
    public override void AfterInitProj(MagicCustomController ProjController)
    {

    }

    /// <summary>
    /// Inherited method. Not implemented as this modifier doesn't modify trajectory.
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {

    }

    /// <summary>
    /// This method is used to spawn an FX before the projectile is initialized.
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    /// <param name="spawner">The spawner MagicCustomController.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    public override void BeforeInitProj(MagicCustomController projController,
        MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos)
    {
        base.BeforeInitProj(projController, spawner, ref baseTraj, ref spawnPos);

        // A null asset or one with an invalid runtime key spawns nothing.
        if (toSpawn != null && toSpawn.RuntimeKeyIsValid())
        {
            ControllerMovement cMovent = null;
            ControllerAnimation cAnim = null;
            // Either behavior may stay null and is passed to SpawnFx as it is.
            spawner.TryGetSpecificBehavior(out cMovent);
            spawner.TryGetSpecificBehavior(out cAnim);

            // The FX appears at spawnPos, rotated about z to match baseTraj, using the values they
            // hold when this call runs.
            FxSpawner.SpawnFx(toSpawn, spawnPos, Quaternion.Euler(0, 0, Magic.Helpers.MagicGeometry.AngleFromVector2(baseTraj)), true, cMovent, cAnim);
        }
    }
}
