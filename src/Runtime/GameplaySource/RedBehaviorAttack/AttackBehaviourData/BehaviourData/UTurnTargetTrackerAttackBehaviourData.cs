/*
 * Settings for the u-turn tracker behavior: which target to face, how flips are triggered
 * (instantly, past a distance or after a delay), and the cooldown and dead zone used between
 * flips.
 */
using UnityEngine;
using Magic.Gameplay.Content;

public class UTurnTargetTrackerAttackBehaviourData : AttackSubBehaviorData, IRefactorizationCallback
{
    public ETarget target;
    public EFlipBehavior flipBehavior;
    public override int uniqueID => 276;
    public override System.Type neededBehavior { get => typeof(UTurnTargetTrackerAttackBehaviour); }
    public float timeStart;
    public float timeEnd = 2;
    public float cooldownAfterFlip = 1f;
    public float horizontalDeltaToNotFlick = 0.1f;
    public float flipDistance = 3f;
    public float flipTime = 1f;
    public bool turnOnlyAtTheEnd = false;
    public void OnRefactorization()
    {
        // Copies timeStart and timeEnd into the base timing fields and turns timing on, unless
        // both are 0, in which case the base fields are left unchanged.
        if (timeStart != 0 || timeEnd != 0)
        {
            hasSpecificTiming = true;
            beginTime = timeStart;
            endTime = timeEnd;
        }
    }

    public enum ETarget
    {
        PLAYER,
    }
    public enum EFlipBehavior
    {
        INSTANT,
        DISTANCE,
        TIME,
    }

}
