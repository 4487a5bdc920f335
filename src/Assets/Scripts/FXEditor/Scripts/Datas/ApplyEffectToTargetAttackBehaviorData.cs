using System;
using UnityEngine;
using static MagicAttack;

/// <summary>
/// Config read by ApplyEffectToTargetAttackBehavior.
/// </summary>
public class ApplyEffectToTargetAttackBehaviorData : AttackSubBehaviorData
{
    /// <summary>
    /// Unity stores enum fields as integers, so reordering these values changes choices that are
    /// already saved.
    /// </summary>
    public enum TargetChose
    {
        BestTarget,
        AllTarget,
        NumberOfTarget
    }
    /// <summary>
    /// Any value other than AllTarget or NumberOfTarget falls back to the best target.
    /// </summary>
    public TargetChose targetChose;
    public TargetingHandlerData handlerData;

    /// <summary>
    /// Number of targets the effect is applied to when targetChose is NumberOfTarget
    /// </summary>
    public int numberOfTarget;

    /// <summary>
    /// Put in attackSimpleActionData
    /// </summary>
    public GameAction[] effects;

    /// <summary>
    /// Status apply on target, Or Integer Status
    /// </summary>
    public GenericStatusData statu;

    /// <summary>
    /// Chance status applied
    /// </summary>
    public StatusChanceGameData chanceStatu;


    /// <summary>
    /// Apply Effect only one time or apply evry time this attack behavior is called
    /// </summary>
    public bool applyEffectOnce = true;
    #region MagicBehaviorData Implementation

    public override int uniqueID => 280;

    public override System.Type neededBehavior => typeof(ApplyEffectToTargetAttackBehavior);

    #endregion

}
