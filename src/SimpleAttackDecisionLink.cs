/*
 * Executes a SimpleAttackDecision: after the base Choose, it launches a weapon attack with the
 * decision's flag through the FightComponent found in LinkAllDependencies.
 */
using UnityEngine;

public class SimpleAttackDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public FightComponent fightComp;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);

        // The decision must be a SimpleAttackDecision; any other type makes action null and the
        // next line throws.
        SimpleAttackDecision action = decision as SimpleAttackDecision;
        fightComp.PerformAttackWithWeapon(action.asgToLaunch);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (fightComp == null)
        {
            // The true argument also searches inactive children.
            fightComp = controller.GetComponentInChildren<FightComponent>(true);
        }
    }
}
