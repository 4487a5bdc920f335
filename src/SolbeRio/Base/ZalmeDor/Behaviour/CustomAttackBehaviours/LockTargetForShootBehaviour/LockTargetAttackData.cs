/*
 * Options for locking a shot target: a direction or a position, one or several saved spots, with
 * optional clearing first. A non-zero deprecated offset is migrated into the base timing.
 */
using System;
using UnityEngine;

public class LockTargetAttackData : OneTimeAttackSubBehaviorData, IRefactorizationCallback
{
    public override int uniqueID => 9;

    public override Type neededBehavior => typeof(LockTargetAttackBehaviour);

    public float timeOffsetBeforeLock = 0;
    public LockType lockType = LockType.Direction;
    public bool useMultipleSavedSpots = false;
    public bool resetSavedSpots = false;

    #region Refactorization

    public void OnRefactorization()
    {

        if (timeOffsetBeforeLock != 0)
        {
            hasSpecificTiming = true;
            beginTime = timeOffsetBeforeLock;
        }

    }

    #endregion

    public enum LockType
    {
        Direction,
        Position
    }
}
