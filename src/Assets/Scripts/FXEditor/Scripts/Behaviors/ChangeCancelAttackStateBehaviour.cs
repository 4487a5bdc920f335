/// <summary>
///  ChangeCancelAttackStateData
/// 
///  Attack behavior to allow cancelling attack durring during time frame.
/// </summary>

using UnityEngine;

public class ChangeCancelAttackStateBehaviour : GenericAttackBehavior
{
    #region ChangeCancelAttackBehavior


    #endregion
    #region MonoBehavior

    /// <summary>
    /// Looked up among the controller's children if unset; its controller is also what each
    /// HandleFloat timing is evaluated against.
    /// </summary>
    public ClassicFightComponent fightComp; 
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (fightComp == null)
        {
            fightComp = controller.transform.GetComponentInChildren<ClassicFightComponent>();
        }
    }
    #region AttackHandling

    /// <summary>
    /// At start, each cancel type is allowed only when canCancelBefore is above zero; a window
    /// beginning at 0 blocks that cancel from the first frame.
    /// </summary>
    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        ChangeCancelAttackStateData thisData = data as ChangeCancelAttackStateData;
        for (int i = 0; i < thisData.CancelAttackConfig.Length; i++)
        {
            float canCancelBefore = thisData.CancelAttackConfig[i].canCancelBefore.GetValue(fightComp.controller);
            fightComp.ChangeCancelAttackState(thisData.CancelAttackConfig[i].cancelType, canCancelBefore > 0f);
        }
    }


    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        ChangeCancelAttackStateData thisData = data as ChangeCancelAttackStateData;
        for (int i = 0; i < thisData.CancelAttackConfig.Length; i++)
        {
            float canCancelBefore = thisData.CancelAttackConfig[i].canCancelBefore.GetValue(fightComp.controller);
            float canCancelAfter = thisData.CancelAttackConfig[i].canCancelAfter.GetValue(fightComp.controller);

            // Inside the inclusive window [before, after] the cancel is blocked; past it, it is
            // allowed again; before it, the state set at start is left as is. Example: before 0.2
            // and after 0.5 give blocked at 0.3 and allowed at 0.6.
            if (atkTime >= canCancelBefore && atkTime <= canCancelAfter)
            {
                fightComp.ChangeCancelAttackState(thisData.CancelAttackConfig[i].cancelType, false);
            } else if (atkTime > canCancelAfter)
            {
                fightComp.ChangeCancelAttackState(thisData.CancelAttackConfig[i].cancelType, true);
            }
        }
    }
    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        // Exit clears every cancel state at once rather than restoring each config.
        fightComp.ClearCancelAttackState();

    }
    #endregion

    #endregion


}
