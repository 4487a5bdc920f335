/// <summary>
/// ApplyGameActionOnAttack
/// This AttackSubBehaviorData is used to execute GameActions on the FightComponent of an Enemy;
/// It will not work on players
/// </summary>

using System;
using static MagicAttack;
using UnityEngine;

/// <summary>
/// One-shot data whose actions run on the FightComponent. OnRefactorization moves the old offset
/// field into the shared timing.
/// </summary>
public class ApplyGameActionOnAttackData : OneTimeAttackSubBehaviorData,IRefactorizationCallback
{
    #region privateFields
    #endregion

    #region ApplyGameActionOnAttackData


    /// <summary>
    /// Use beginTime instead
    /// </summary>
    public float timeOffsetBeforeActions;

    /// <summary>
    /// The GameActions will be executed on the FightComponent of the Enemy
    /// </summary>
    public GameAction[] allActions;

    /// <summary>
    /// Allow to set GameAction who need to be activated and desactivated at some time to work.
    /// For example : to change the denifition of a fightCol during the attack.
    /// </summary>
    public UpdatableGameActionGroup updatableGameActionGroup;

    #endregion

    #region MagicBehaviorData Implementation
    public override int uniqueID => 8;

    public override Type neededBehavior => typeof(ApplyGameActionOnAttackBehaviour);

    /// <summary>
    /// A positive timeOffsetBeforeActions becomes beginTime and turns on specific timing, so 0.3
    /// gives beginTime 0.3. A value of 0 or less leaves the timing untouched. The old field is not
    /// cleared, so repeated calls write the same values.
    /// </summary>
    public void OnRefactorization()
    {
        if (timeOffsetBeforeActions > 0)
        {
            hasSpecificTiming = true;
            beginTime = timeOffsetBeforeActions;
        }
    }
    #endregion

}
