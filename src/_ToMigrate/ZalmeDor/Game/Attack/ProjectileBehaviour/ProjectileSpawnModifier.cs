using UnityEngine;

/// <summary>
/// Base class to spawn a projectile receiving a list of these.
/// </summary>
public abstract class ProjectileSpawnModifier : GameData
{
    /// <summary>
    /// Modifies the trajectory of the projectile before instantiate it.
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    /// <param name="hasTarget">Indicates if the projectile has a target.</param>
    public virtual void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj,
        ref Vector2 spawnPos, ref Transform transform, ref bool hasTarget)
    {
        // By default, the overload that takes hasTarget forwards to the four-argument overload and
        // leaves hasTarget as the caller set it. A subclass that overrides only the four-argument
        // version still runs when callers use this one. The three-argument overload is separate
        // and is never reached from here.
        ModifyTrajectory(spawner, ref baseTraj, ref spawnPos, ref transform);
    }

    /// <summary>
    /// Modifies the trajectory of the projectile before instantiate it.
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    public virtual void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj,
        ref Vector2 spawnPos, ref Transform transform)
    {

    }

    /// <summary>
    /// Modifies the trajectory of the projectile before instantiate it.
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    public virtual void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos)
    {

    }

    /// <summary>
    /// Called after the projectile base behaviors are initialized to modify the behaviors of
    /// the spawned projectile.
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    public abstract void AfterInitProj(MagicCustomController projController);

    /// <summary>
    /// Modifies the trajectory and spawn position directly before instantiate it.
    /// </summary>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    public virtual void BeforeInitProj(MagicCustomController projController,
        MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos)
    {

    }
}

/// <summary>
/// Serializable class that groups ProjectileSpawnModifiers and allows to define an offset.
/// </summary>
[System.Serializable]
public class ProjectileSpawnModifierGroup
{
    /// <summary>
    /// The time offset before spawning the projectile.
    /// </summary>
    public float timeOffsetBeforeSpawn;

    /// <summary>
    /// The position offset from the attack component.
    /// </summary>
    [Space]
    public Vector2 positionOffset;

    /// <summary>
    /// Indicates whether to consider U-turns for position offset.
    /// </summary>
    public bool considerUturnForPositionOffset;

    /// <summary>
    /// The angle offset from the trajectory.
    /// </summary>
    public float angleOffset;

    /// <summary>
    /// Indicates whether to apply the angle offset last.
    /// </summary>
    [Tooltip("If true, apply this angle offset last")]
    public bool applyAngleOffsetLast;

    /// <summary>
    /// The list of ProjectileSpawnModifiers.
    /// </summary>
    public System.Collections.Generic.List<ProjectileSpawnModifier> modifiers;

    /// <summary>
    /// The list of generic ProjectileModifierDatas.
    /// </summary>
    public System.Collections.Generic.List<ProjectileModifierData> genericModifiers = new System.Collections.Generic.List<ProjectileModifierData>();
}
