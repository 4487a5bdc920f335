/// <summary>
/// ApplyGameActionOnAttack
/// This behavior is used to execute game actions on the FightComponent of an Enemy;
/// It will not work on players
/// </summary>
using UnityEngine;

/// <summary>
/// Runs the data's game actions once on the owner's FightComponent and starts its updatable
/// actions. Those actions stop on attack exit.
/// </summary>
public class ApplyGameActionOnAttackBehaviour : OneTimeAttackBehavior
{
    #region ApplyGameActionOnAttackData

    #region ApplyGameActionOnAttackData initialisation

    public FightComponent fightComp;

    #endregion

    /// <summary>
    /// The FightComponent, where the FightGameAction will be executed.
    /// This behavior will not work on players controller
    /// !!! Creature must have a FightComponent
    /// </summary>

    #endregion


    #region MonoBehavior

    #region DepretiatedAttackHandling

    #endregion

    #endregion

    #region implementations

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (fightComp == null)
        {
            // Fallback lookup when nothing is assigned in the inspector.
            fightComp = controller.transform.GetComponentInChildren<FightComponent>();
        }
    }

    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);
        ApplyGameActionOnAttackData thisData = data as ApplyGameActionOnAttackData;
        var actions = (data as ApplyGameActionOnAttackData).allActions;
        // A null allActions skips the one-shot actions; the updatable group below still starts.
        if (actions != null)
        {
            actions.Execute(fightComp);
        }

        // Update activation
        thisData.updatableGameActionGroup.StartAll(fightComp);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        // StopAll here pairs with StartAll in Execute, so updatable actions stay active only while
        // the attack runs.
        ApplyGameActionOnAttackData thisData = data as ApplyGameActionOnAttackData;
        // Update activation
        thisData.updatableGameActionGroup.StopAll(fightComp);
    }

    #endregion

}
