using UnityEngine;

/// <summary>
/// Modifier to add a permanent damage to a projectile.
/// </summary>
public class AddPermanentDamageProjectileModifier : ProjectileSpawnModifier
{
    /// <summary> The amount of permanent damage. </summary>
    [Range(0, 100)]
    public float permanentDamageAmount;

    /// <summary>
    /// Initialize the projectile with the right values top apply permanent damage
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    public override void AfterInitProj(MagicCustomController projController)
    {
        PermanentDamageOnProjectile damageProj = null;
        // If the projectile has no PermanentDamageOnProjectile, this does nothing. projController
        // must not be null here.
        if (projController.TryGetSpecificBehavior(out damageProj))
        {
            damageProj.PermanentDamageAmount = permanentDamageAmount;
        }
    }

    /// <summary>
    /// An inherite method does not need to be filled
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {

    }
}
