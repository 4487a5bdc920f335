/*
 * When a WaitDecision is chosen, its duration in seconds is added to the handler's sub-decision
 * cooldown. Init and LinkAllDependencies only defer to the base class.
 */
using UnityEngine;

public class WaitDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        WaitDecision wait = decision as WaitDecision;

        handler.AddSubDecisionCooldown(wait.duration);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }
}
