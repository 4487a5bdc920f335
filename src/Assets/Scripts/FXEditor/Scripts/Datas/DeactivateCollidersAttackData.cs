/// <summary>
/// DeactivateCollidersAttackBehaviourData
/// 
/// Put on AttackData to use DeactivateCollidersAttackBehaviour
/// </summary>
using System;
using UnityEngine;


public class DeactivateCollidersAttackData : AttackSubBehaviorData, IRefactorizationCallback
{
    /// <summary>
    /// EColliderType use on data to determine wich collider to disable
    /// </summary>
    [Flags]
    public enum EColliderType
    {
        /// <summary>
        /// Bit values so the flags combine. Physic | Repulsor (3) switches both.
        /// </summary>
        Physic = 1 << 0, 
        Repulsor = 1 << 1,
    }

    #region DeactivateCollidersAttackData

    /// <summary>
    /// Determine which enemy collider to disable
    /// </summary>
    public EColliderType targetColliders = EColliderType.Physic;
    /// <summary>
    /// If target is inside disable or enable
    /// </summary>
    public bool colliderActiveDuringTime;
    /// <summary>
    /// Time before execute the behavior
    /// </summary>
    public float startTime;
    /// <summary>
    /// Mendatory to be true if endTime is different from Attack endTime
    /// Stop the execution of the behavior at a determined time
    /// </summary>
    public bool hasEndTimeDifferentFromAttack;
    /// <summary>
    /// Time to stop execute the behavior
    /// </summary>
    public float endTime = -1f;
    #endregion


    #region MagicBehaviorData Implementation
    public override int uniqueID => 279;

    public override Type neededBehavior => typeof(DeactivateCollidersAttackBehaviour);

    #endregion


    /// <summary>
    /// Moves the legacy start/end fields into the shared timing. This happens when startTime is not
    /// 0 or a separate end time is flagged, so startTime 0.5 gives beginTime 0.5.
    /// </summary>
    public void OnRefactorization()
    {
        if (startTime != 0 || hasEndTimeDifferentFromAttack)
        {
            hasSpecificTiming = true;
            beginTime = startTime;
            endTime = endTime;
        }
    }

}
