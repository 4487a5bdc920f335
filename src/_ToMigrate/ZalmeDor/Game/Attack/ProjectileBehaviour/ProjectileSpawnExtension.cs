using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// This static class is used to spawn projectiles.
/// </summary>
public static class ProjectileSpawner
{
    /// <summary>
    /// This method is used to spawn a projectile.
    /// </summary>
    /// <param name="asset">The MagicAsset to spawn.</param>
    /// <param name="position">The position of the projectile.</param>
    /// <param name="rotation">The rotation of the projectile.</param>
    /// <returns>The spawned projectile.</returns>
    public static GameObject Spawn(MagicAsset asset, Vector3 position, Quaternion rotation = default)
    {
        (GameObject vfxInstance, MagicInstantiationManager.IInstantiationRequest container) =
            PoolManager.InstantiateAtPos(asset, position, rotation);
        // Spawn returns null when the pool cannot instantiate the asset, so callers must check the
        // result before using it.
        if (vfxInstance == null)
        {
            MagicDebug.DebugLogError("ProjectileSpawner: Could not spawn " + asset +
                ", could not instantiate prefab.");
        }
        return vfxInstance;
    }

    /// <summary>
    /// This method is used to initialize a projectile.
    /// </summary>
    /// <param name="controller">The MagicCustomController.</param>
    /// <param name="spawner">The FightComponent.</param>
    /// <param name="initDir">The initial direction.</param>
    /// <param name="dmg">The damage.</param>
    /// <param name="usedAtk">The used Attack.</param>
    /// <param name="weaponUsed">The used Flag.</param>
    /// <returns>The initialized projectile.</returns>
    public static ProjectileBehavior InitProjectile(MagicCustomController controller,
        FightComponent spawner, Vector2 initDir, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        ProjectileBehavior instancedProj = null;
        // Unity's bool conversion on the controller is false for a null or destroyed object, so
        // existProj is false in those cases and instancedProj stays null.
        bool existProj = controller && controller.TryGetSpecificBehavior(out instancedProj);
        if (controller != null)
        {
            if (existProj)
            {
                // When no spawner is given, the scale is Vector3.one, so it never carries a size
                // left from an earlier use.
                if (!instancedProj.scaleIsImmutable)
                {
                    controller.Transform.localScale =
                        spawner != null ? spawner.GetProjectileScale() : Vector3.one;
                }
                else
                {
                    // A behavior flagged scaleIsImmutable always gets unit scale, ignoring the
                    // spawner's projectile scale.
                    controller.Transform.localScale = Vector3.one;
                }
            }
            else
            {
                controller.Transform.localScale =
                    spawner != null ? spawner.GetProjectileScale() : Vector3.one;
            }
        }
        if (existProj)
        {
            // The scale is set before the behavior's InitProjectile runs, so initialization sees
            // the final scale.
            instancedProj.InitProjectile(spawner, initDir, dmg, usedAtk, weaponUsed);
        }
        // Returns null when the controller has no ProjectileBehavior, even though its scale may
        // already have been set.
        return instancedProj;
    }
}
