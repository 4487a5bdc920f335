using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Projectile modifier that sets the projectile's initial direction to face a target.
/// </summary>
public class FaceTargetProjectileSpawnModifier : ProjectileSpawnModifier
{
    /// <summary>
    /// Enum defining the four possible behaviours.
    /// </summary>
    public enum EBehaviour
    {
        /// <summary>
        /// Targets the handler's BestTarget.
        /// </summary>
        BEST_TARGET,
        /// <summary>
        /// Targets a random entry of CurrentTargets.
        /// </summary>
        RANDOM_AMONG_TARGETS,
        /// <summary>
        /// Targets CurrentTargets[0].
        /// </summary>
        FIRST_AMONG_TARGETS,
        /// <summary>
        /// Aims at the nearest player's last saved position from EnemyShootTargetManager.
        /// </summary>
        LOCK_TARGET
    }

    /// <summary>
    /// Enum defining the targeted position of the target TargetingHandler.
    /// </summary>
    public enum ETargetPos
    {
        /// <summary>
        /// Aims at the target's GetTargetCenter().
        /// </summary>
        CENTER,
        /// <summary>
        /// Aims at the target object's transform position.
        /// </summary>
        BOTTOM
    }

    public EBehaviour behaviour;
    public ETargetPos targetPos;

    /// <summary>
    /// Added to the target position in world space, and only when applyOffsetOnTarget is set.
    /// </summary>
    public Vector2 offset = Vector2.zero;
    public bool applyOffsetOnTarget;
    /// <summary>
    /// Measured with MagicGeometry.AngleBetweenVector2 and used only when applyAngleRestriction is
    /// set.
    /// </summary>
    public float maxAngleDiff = 90f;
    public bool applyAngleRestriction;


    /// <summary>
    /// This method does not apply to projectiles.
    /// </summary>
    public override void AfterInitProj(MagicCustomController projController)
    {

    }

    /// <summary>
    /// This overload discards whether a target was found. baseTraj is left unchanged when none is.
    /// </summary>
    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {
        TargetingHandler handler = null;
        // handler stays null if the spawner has none. Each Face method except LOCK_TARGET logs an
        // error and returns false in that case.
        spawner.TryGetSpecificBehavior(out handler);

        GetTargetDirection(spawner, handler, ref baseTraj, spawnPos);
    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj,
        ref Vector2 spawnPos, ref Transform transform, ref bool hasTarget)
    {
        TargetingHandler handler = null;
        spawner.TryGetSpecificBehavior(out handler);

        // hasTarget is always overwritten with the result, including false.
        hasTarget = GetTargetDirection(spawner, handler, ref baseTraj, spawnPos);
    }

    /// <summary>
    /// Tries to get a target for the spawnnin entity based on the condition set in the EBehaviour enum
    /// </summary>
    public bool GetTargetDirection(MagicCustomController spawner, TargetingHandler targetingHandler, ref Vector2 targetDirection, Vector2 projPos)
    {
        switch (behaviour)
        {
            case EBehaviour.BEST_TARGET: return FaceBestTarget(targetingHandler, ref targetDirection, projPos);
            case EBehaviour.FIRST_AMONG_TARGETS: return FaceFirstAmongTargets(targetingHandler, ref targetDirection, projPos);
            case EBehaviour.RANDOM_AMONG_TARGETS: return FaceRandomAmongTargets(targetingHandler, ref targetDirection, projPos);
            case EBehaviour.LOCK_TARGET: return FaceLockTarget(spawner, ref targetDirection, projPos);
            // Any unlisted behaviour value leaves the direction untouched and reports no target.
            default: return false;
        }
    }

    /// <summary>
    /// This methods tries to get the BestTarget in spawner's TargetingHandler
    /// </summary>
    public bool FaceBestTarget(TargetingHandler targetingHandler, ref Vector2 baseDir, Vector2 projPos)
    {
        if (targetingHandler == null)
        {
            MagicDebug.DebugLogError("Projectile can't face best target with no TargetingHandler on spawner !", targetingHandler);
            return false;
        }
        // BestTarget with a null objectTarget means there is no best target, so the direction is
        // not changed.
        if (targetingHandler.BestTarget.objectTarget == null)
        {
            return false;
        }

        Vector2 target = GetTargetPos(targetingHandler.BestTarget) + (applyOffsetOnTarget ? offset : Vector2.zero);

        // The direction is measured from the projectile's spawn position, not from the spawner.
        baseDir = ApplyAngleRestriction(baseDir, (target - projPos).normalized);

        return true;
    }

    /// <summary>
    /// This method tries to get the first object in spawner's TargetingHandler's currentTargets list
    /// </summary>
    public bool FaceFirstAmongTargets(TargetingHandler targetingHandler, ref Vector2 baseDir, Vector2 projPos)
    {
        if (targetingHandler == null)
        {
            MagicDebug.DebugLogError("Projectile can't face first target with no TargetingHandler on spawner !", targetingHandler);
            return false;
        }
        if (targetingHandler.CurrentTargets.Count == 0)
        {
            return false;
        }

        Vector2 target = GetTargetPos(targetingHandler.CurrentTargets[0]) + (applyOffsetOnTarget ? offset : Vector2.zero);

        baseDir = ApplyAngleRestriction(baseDir, (target - projPos).normalized);

        return true;
    }

    /// <summary>
    /// This method tries to get a random object in spawner's TargetingHandler's current targets
    /// </summary>
    public bool FaceRandomAmongTargets(TargetingHandler targetingHandler, ref Vector2 baseDir, Vector2 projPos)
    {
        if (targetingHandler == null)
        {
            MagicDebug.DebugLogError("Projectile can't face first target with no TargetingHandler on spawner !", targetingHandler);
            return false;
        }
        if (targetingHandler.CurrentTargets.Count == 0)
        {
            return false;
        }

        // The integer Random.Range excludes the upper bound, so the index lies between 0 and Count
        // - 1.
        int index = Random.Range(0, targetingHandler.CurrentTargets.Count);

        Vector2 target = GetTargetPos(targetingHandler.CurrentTargets[index]) + (applyOffsetOnTarget ? offset : Vector2.zero);

        baseDir = ApplyAngleRestriction(baseDir, (target - projPos).normalized);

        return true;
    }

    /// <summary>
    /// This methods gets the nearest player's position from the spawner's EnemyShootTargetManagerComponent
    /// </summary>
    public bool FaceLockTarget(MagicCustomController spawner, ref Vector2 baseDir, Vector2 projPos) //only for enemies
    {
        EnemyShootTargetManager shootTargetManager = null;
        spawner.TryGetSpecificBehavior(out shootTargetManager);

        if (shootTargetManager == null)
        {
            MagicDebug.DebugLogError("Projectile can't face lock target with no EnemyShootTargetManager on spawner !", spawner);
            return false;
        }

        // Uses a saved position rather than the player's live position.
        Vector2 target = shootTargetManager.GetLastSavePositionOfNearestPlayer() + (applyOffsetOnTarget ? offset : Vector2.zero);

        baseDir = ApplyAngleRestriction(baseDir, (target - projPos).normalized);

        return true;
    }

    /// <summary>
    /// Returns the wanted position as per the configuration of this script
    /// </summary>
    private Vector2 GetTargetPos(TargetingHandler.Target target)
    {
        switch (targetPos)
        {
            case ETargetPos.BOTTOM: return target.objectTarget.transform.position;
            default: return target.GetTargetCenter();
        }
    }

    /// <summary>
    /// Tests if the angle between the two vectors is bigger that the maximum angle to have a trajectory
    /// </summary>
    private Vector2 ApplyAngleRestriction(Vector2 baseDir, Vector2 dirAfterModifier)
    {
        if (!applyAngleRestriction)
        {
            return dirAfterModifier;
        }
        // The comparison uses >=, so a difference exactly equal to maxAngleDiff is rejected. Abs
        // makes the side irrelevant. With 90, a base pointing right and a target straight up falls
        // back to the base.
        if (Mathf.Abs(MagicGeometry.AngleBetweenVector2(baseDir, dirAfterModifier)) >= maxAngleDiff)
        {
            return baseDir; //Invalid direction, reset to base
        }
        else
        {
            return dirAfterModifier;
        }
    }
}
