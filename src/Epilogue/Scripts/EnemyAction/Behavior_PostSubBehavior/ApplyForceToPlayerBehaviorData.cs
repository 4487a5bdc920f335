/*
 * Configures ApplyForceToPlayerBehavior: when the push happens, its direction, how the source
 * target is located, and its strength over time through forcePower and forceCurve.
 */
using System;
using UnityEngine;

public class ApplyForceToPlayerBehaviorData : AttackSubBehaviorData, IRefactorizationCallback
{
    public enum ETimingType
    {
        SPECIFIC_TIME,
        ON_HIT
    }
    public ETimingType timingType;

    public enum EDirectionType
    {
        REPULSE_FROM_SOURCE,
        VACCUM_TO_SOURCE,
        OVERRIDE
    }
    public EDirectionType directionType;

    public enum ETargetType
    {
        NAME,
        CATEGORY,
    }
    public ETargetType targetType;
    public string sourceTarget;

    /// <summary>
    /// -1 means the push after a hit lasts until the attack exits.
    /// </summary>
    public float activeTimeAfterHit = -1;

    public Vector2 overrideDirection = Vector2.zero;

    public float forcePower = 10;
    /// <summary>
    /// The default curve returns 1 across 0 to 1, giving a constant push of forcePower.
    /// </summary>
    public AnimationCurve forceCurve = AnimationCurve.Constant(0, 1, 1);

    public override int uniqueID => 289;
    public override Type neededBehavior => typeof(ApplyForceToPlayerBehavior);


    public float applyStartTime = 0;
    public bool endTimeDifferentFromAttack = false;
    public float applyEndTime;

    public void OnRefactorization()
    {
        // For timed pushes this copies applyStartTime and applyEndTime into the inherited timing
        // fields read by GetApplyTimeDuration; endTime becomes -1 unless
        // endTimeDifferentFromAttack is set.
        if (timingType == ETimingType.SPECIFIC_TIME)
        {
            hasSpecificTiming = true;
            beginTime = applyStartTime;
            endTime = endTimeDifferentFromAttack ? applyEndTime : -1;
        }
    }
}
