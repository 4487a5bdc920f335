using UnityEngine;

/// <summary>
/// Modifier to add stun damage to a projectile.
/// </summary>
public class AddStunProjectileModifier : ProjectileSpawnModifier
{
    /// <summary> The amount of stun damage inflicted. </summary>
    public float StunDamage;

    /// <summary>
    /// Initialize the projectile with the right values top apply stun damage
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    public override void AfterInitProj(MagicCustomController projController)
    {
        // Unity's bool conversion also rejects a destroyed controller, not only a null reference.
        if (!projController)
        {
            return;
        }

        StunOnProjectile stunProj = null;
        // If the projectile has no StunOnProjectile, nothing changes and no error is raised.
        if (projController.TryGetSpecificBehavior(out stunProj))
        {
            stunProj.stunAmount = StunDamage;
        }
    }

    /// <summary>
    /// An inherite method does not need to be filled
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos,
        ref Transform transform)
    {

    }
}
