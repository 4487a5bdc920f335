using UnityEngine;

/// <summary>
/// Modifier to curve the trajectory of a projectile
/// </summary>
public class CurveProjectileModifier : ProjectileSpawnModifier
{
    //Base Values
    public float fixDistance = 5f;
    /// <summary>
    /// Passed through to ProjectileBehaviourByCurve.SetDatas as the speed.
    /// </summary>
    public float speed = 1f;
    /// <summary>
    /// Passed through to ProjectileBehaviourByCurve.SetDatas as the curve multiplier.
    /// </summary>
    public float CurveMultiplier = 5f;

    //Special instance
    /// <summary> The type of target (Nearest enemy, Player). </summary>
    public ProjectileBehaviourByCurveData.TargetType targetType;

    /// <summary> If true, the projectile behaves as a spawned instance of another projectile. </summary>
    public bool isSpecialInstance;

    /// <summary> If true, add an offset to the target position. </summary>
    public bool addOffsetOnTarget;

    /// <summary> The offset to apply on the target. </summary>
    public Vector2 offSetOntarget = Vector2.zero;

    //Deep values
    /// <summary> Overrides the curve with a new one. </summary>
    public bool overrideCurve;

    /// <summary> The new animation curve to use</summary>
    public AnimationCurve newCurve;

    /// <summary> The spawner of the projectile. </summary>
    private MagicCustomController spawnerGO;

    /// <summary>
    /// Initializes the projectile and attacker
    /// </summary>
    /// <param name="projController">The MagicCustomController of the projectile being initialized.</param>
    /// <param name="spawner">The MagicCustomController of the spawner.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    public override void BeforeInitProj(MagicCustomController projController, MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos)
    {
        // The spawner is kept in a field and read later in AfterInitProj. BeforeInitProj must
        // therefore run first for the same projectile, and the field keeps only the most recent
        // spawner.
        spawnerGO = spawner;
    }

    /// <summary>
    /// Initialize the projectile with the right values top apply the curve traj
    /// </summary>
    /// <param name="ProjController">The projectile to initialize.</param>
    public override void AfterInitProj(MagicCustomController ProjController)
    {
        ProjectileBehaviourByCurve behCurve = null;
        ProjectileBehavior behProj = null;

        // Both the curve behavior and a ProjectileBehavior are required. If either is missing, the
        // projectile is left untouched.
        if (ProjController.TryGetSpecificBehavior(out behCurve) && ProjController.TryGetSpecificBehavior(out behProj))
        {
            // newCurve is passed only when overrideCurve is set, otherwise null. spawnerGO must
            // already be set by BeforeInitProj.
            behCurve.SetDatas(isSpecialInstance, speed, CurveMultiplier, addOffsetOnTarget, offSetOntarget,
                spawnerGO.gameObject,
                overrideCurve ? newCurve : null);

            // Without a fight component the direction defaults to 1. If the sprite direction is
            // -1, a fixDistance of 5 becomes -5.
            float dir = behProj.fightCollider.CurrentFightComponent != null ? behProj.fightCollider.CurrentFightComponent.uturn.GetSpriteDirection() : 1;
            behCurve.SetTarget(targetType, dir * fixDistance);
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
