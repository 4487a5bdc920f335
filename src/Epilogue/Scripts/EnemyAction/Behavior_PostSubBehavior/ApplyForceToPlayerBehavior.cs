/*
 * Pushes the player's movement each physics step while an enemy attack runs. The push happens
 * either from attack start while the player is inside a collider, or for a window after the attack
 * hits. OnAtkStart resolves the first spawned player's BaseControllerMovement and, for on-hit
 * timing, registers for hit callbacks that OnAtkExit removes. OnAtkFixedUpdate routes through
 * CheckIfNeedToApplyForce to ApplyForce, which scales a direction (away from a located target,
 * toward it, or fixed) by forcePower times a curve sample. elapsedTimeFromHit is the state shared
 * between the hit callback and the fixed update.
 */
using Magic.Helpers;
using System.Linq;
using UnityEngine;

public class ApplyForceToPlayerBehavior : GenericAttackBehavior
{
    public CollidingEnumerator forceApplianceCollider;
    public BaseControllerMovement movement;
    public RoomChangeDetector roomDetector;

    /// <summary>
    /// Seconds since the last registered hit; -1 means no hit yet during this attack, which keeps
    /// the on-hit branch idle.
    /// </summary>
    private float elapsedTimeFromHit = -1;
    private BaseControllerMovement playerMovement;

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);

        // Cleared on every start so that a hit from a previous attack cannot leave the on-hit
        // window open.
        elapsedTimeFromHit = -1;
        FindPlayer();

        var forceData = data as ApplyForceToPlayerBehaviorData;
        if (forceData.timingType == ApplyForceToPlayerBehaviorData.ETimingType.ON_HIT)
        {
            RegisterOnAttackHit(true);
        }
        else
        {
            // For SPECIFIC_TIME this gives one push at once, sampling the curve at 0 divided by
            // the apply duration.
            CheckIfNeedToApplyForce(forceData, 0, 1); //timer is 0 when atk start && duration is 1 because it doesn't apply in time.
        }
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);

        if ((data as ApplyForceToPlayerBehaviorData).timingType == ApplyForceToPlayerBehaviorData.ETimingType.ON_HIT)
        {
            RegisterOnAttackHit(false);
        }
    }

    public override void OnAtkFixedUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkFixedUpdate(atkTime, duration, data);

        var forceData = data as ApplyForceToPlayerBehaviorData;
        CheckIfNeedToApplyForce(forceData, atkTime, duration);

        // Incremented after the check, so the first step after a hit applies with elapsed time 0;
        // inside a fixed update Time.deltaTime returns the fixed step.
        if (elapsedTimeFromHit >= 0)
        {
            elapsedTimeFromHit += Time.deltaTime;
        }
    }

    public override void OnAttackHit(DamageReceiver damageReceiver, FightCollider atkCol)
    {
        base.OnAttackHit(damageReceiver, atkCol);
        // Restarting at 0 on each hit means a second hit reopens the full activeTimeAfterHit
        // window.
        elapsedTimeFromHit = 0;
    }

    private void CheckIfNeedToApplyForce(ApplyForceToPlayerBehaviorData forceData, float atkTime, float atkDuration)
    {
        if (forceData.timingType == ApplyForceToPlayerBehaviorData.ETimingType.ON_HIT)
        {
            // An activeTimeAfterHit of -1 keeps pushing until the attack ends; with 0.5 and a 0.02
            // s step, the player gets about 25 pushes.
            if (elapsedTimeFromHit >= 0 && (forceData.activeTimeAfterHit == -1 || elapsedTimeFromHit < forceData.activeTimeAfterHit))
            {
                ApplyForce(forceData, elapsedTimeFromHit, atkDuration);
            }
        }
        else
        {
            // Timed force is only given while the player's movement is among the objects the
            // collider reports; otherwise an error is logged on that step.
            if (forceApplianceCollider.ObjectsMovementBehaviors.Contains(playerMovement))
            {
                float applyTimeDuration = GetApplyTimeDuration(atkDuration, forceData);
                ApplyForce(forceData, atkTime, applyTimeDuration);
            }
            else
            {
                MagicDebug.DebugLogError("There is no movement behavior inside force appliance collider.");
            }
        }
    }

    private void ApplyForce(ApplyForceToPlayerBehaviorData forceData, float atkTime, float applyDuration)
    {
        Vector2 forceDirection = GetForceDirection(forceData);
        // The curve input is a time ratio. For example, beginTime 0.5 and attack duration 2 give
        // an apply duration of 1.5, so at atkTime 0.75 the curve is sampled at 0.5; with
        // forcePower 10 and a curve value of 1, the push is 10.
        float forceToApply = forceData.forcePower * forceData.forceCurve.Evaluate(atkTime / (applyDuration));
        Vector2 fullVelocity = forceDirection * forceToApply;
        // Handed to AddInstantMovement once per call, so the push repeats on every step the caller
        // applies it.
        playerMovement.AddInstantMovement(fullVelocity);
    }

    private Vector2 GetForceDirection(ApplyForceToPlayerBehaviorData forceData)
    {
        switch (forceData.directionType)
        {
            case ApplyForceToPlayerBehaviorData.EDirectionType.REPULSE_FROM_SOURCE:
                Vector2 sourceFollowData = GetTargetFromTargetManager(forceData).transform.position;
                Vector2 playerCenter = playerMovement.GetControllerCenter();
                Vector2 direction = playerCenter - sourceFollowData;
                // Points from the target to the player's center, so the player is pushed away;
                // VACCUM_TO_SOURCE is the same vector reversed.
                return direction.normalized;

            case ApplyForceToPlayerBehaviorData.EDirectionType.VACCUM_TO_SOURCE:
                return ((Vector2)GetTargetFromTargetManager(forceData).transform.position - (Vector2)playerMovement.GetControllerCenter()).normalized;

            case ApplyForceToPlayerBehaviorData.EDirectionType.OVERRIDE:
                // Not normalized, so its length scales the push: (2,0) with forcePower 10 and
                // curve value 1 gives (20,0).
                return forceData.overrideDirection;

            default:
                MagicDebug.DebugLogError("Can't apply force because enum type is not handled.", this);
                return Vector2.zero;
        }
    }

    private InGamePositionTarget GetTargetFromTargetManager(ApplyForceToPlayerBehaviorData forceData)
    {
        switch (forceData.targetType)
        {
            case ApplyForceToPlayerBehaviorData.ETargetType.NAME:
                // The lookup uses the room reported by roomDetector, reading sourceTarget as a
                // name here and as a category below.
                return SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByName(forceData.sourceTarget, true, roomDetector.myRoom);

            case ApplyForceToPlayerBehaviorData.ETargetType.CATEGORY:
                return SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByCategory(forceData.sourceTarget, true, roomDetector.myRoom);
        }
        MagicDebug.DebugLogError("Can't reach this code. Enum value not handled", this);
        return null;
    }

    private void FindPlayer()
    {
        if (PlayerSpawner.SpawnedPlayers.Count > 0)
        {
            // Only the first spawned player is pushed; if it has no movement behavior,
            // playerMovement keeps its previous value.
            if (!PlayerSpawner.GetFirstPlayer().controller.TryGetSpecificBehavior<BaseControllerMovement>(ref playerMovement))
            {
                MagicDebug.DebugLogError("There is no movement on spawned player ! Can't apply force.");
                return;
            }
        }
        else
        {
            MagicDebug.DebugLogError("There is no player spawned ! Can't apply force to it.", this);
            return;
        }
    }

    private float GetEndTimeAttack(float originalAtkDuration, ApplyForceToPlayerBehaviorData forceData)
    {
        if (!forceData.HasSpecificEndTime)
        {
            return originalAtkDuration;
        }
        return forceData.endTime;
    }

    private float GetApplyTimeDuration(float originalAtkDuration, ApplyForceToPlayerBehaviorData forceData)
    {
        // Duration is end minus start: the attack's own duration or endTime, less beginTime when
        // the data has specific timing.
        return GetEndTimeAttack(originalAtkDuration, forceData) - (forceData.hasSpecificTiming ? forceData.beginTime : 0);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        // Unset references are searched for among all children of the controller's root object, so
        // inspector assignments are kept.
        if (movement == null)
            movement = controller.transform.root.GetComponentInChildren<BaseControllerMovement>();

        if (roomDetector == null)
            roomDetector = controller.transform.root.GetComponentInChildren<RoomChangeDetector>();

    }
}
