/*
 * Executes a dash decision by calling Use on the controller's DashHandler after the base Choose,
 * ignoring the decision's contents.
 */
using UnityEngine;

public class SimpleDashDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public DashHandler dash;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);

        dash.Use();
    }

    protected override void LinkAllDependencies()
    {
        if (dash == null)
        {
            // Without the includeInactive argument, only active children are searched.
            dash = controller.GetComponentInChildren<DashHandler>();
        }
    }
}
