using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Modifier to spawn a projectile on the last hit position of an entity.
/// </summary>
public class SpawnOnLastHitProjectileModifier : ProjectileSpawnModifier //Has to be used on a projectile with ProjectileFromToSpawnerBehavior
{
    /// <summary>
    /// Specifies the type of spawn, whether it should be spawned in the transform form or at the position.
    /// </summary>
    public enum SpawnType
    {
        Position,
        Transform
    }

    /// <summary>
    /// The type of spawn of this modifier.
    /// </summary>
    public SpawnType spawnType;

    /// <summary>
    /// Inherited method. Not implemented as this modifier doesn't need to interract with the projectile after init.
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    public override void AfterInitProj(MagicCustomController projController)
    {
        return;
    }

    /// <summary>
    /// Inherited method. Not implemented as this modifier doesn't need to interract with the projectile before instantiating it.
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    /// <param name="spawner">The spawner MagicCustomController.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    public override void BeforeInitProj(MagicCustomController projController, MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos)
    {
        return;
    }

    /// <summary>
    /// This method is used to modify the trajectory and spawn position of the projectile, here to adapt it to the last hit spot of the spawner's position.
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {
        // If the spawner lacks RegisterLastHitBehavior, the position and transform stay unchanged.
        RegisterLastHitBehavior behLastHit = null;
        if (spawner.TryGetSpecificBehavior(out behLastHit))
        {
            // Nothing has been hit yet, so the default spawn is kept.
            if (behLastHit.LastHitReceiver != null)
            {
                switch (spawnType)
                {
                    case SpawnType.Position:
                        // Spawns at the hit receiver's controller position as it is at this
                        // moment.
                        spawnPos = behLastHit.LastHitReceiver.controller.transform.position;
                        break;
                    case SpawnType.Transform:
                         // Hands the caller the receiver's controller transform in place of the
                         // original one. The spawn position is not changed.
                         transform = behLastHit.LastHitReceiver.controller.transform;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
