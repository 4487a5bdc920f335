/// <summary>
///  ChangeCancelAttackStateData
/// 
///  Attack Data to allow attack Cancelation at some time frame
/// </summary>
using System;
using Magic.Gameplay.Attacks;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Holds the list of cancel windows that ChangeCancelAttackStateBehaviour reads at attack start and
/// on every attack update.
/// </summary>
public class ChangeCancelAttackStateData : AttackSubBehaviorData
{
    #region ChangeCancelAttackStateData

    #endregion

    #region MagicBehaviorData Implementation
    public override int uniqueID => 27;

    #endregion

    #region ChangeCancelAttackStateBehaviour

    public override Type neededBehavior => typeof(ChangeCancelAttackStateBehaviour);
    #endregion

    #region Serialized Config

    /// <summary>
    /// One window: cancelType is allowed at start when canCancelBefore is above zero, blocked from
    /// canCancelBefore to canCancelAfter inclusive, and allowed again after it.
    /// </summary>
    [Serializable]
    public class ChangeCancelConfigData
    {
        public ClassicFightComponent.CancelType cancelType;
        [Tooltip("Can Cancel attack before this time")]

        public HandleFloat canCancelBefore = new HandleFloat("canCancelBefore", typeof(ChangeCancelAttackStateData));
        [Tooltip("Can Cancel attack after this time")]

        public HandleFloat canCancelAfter = new HandleFloat("canCancelAfter", typeof(ChangeCancelAttackStateData));
    }

    /// <summary>
    /// All different cancellelation config
    /// </summary>
    public ChangeCancelConfigData[] CancelAttackConfig;
    
    #endregion

}
