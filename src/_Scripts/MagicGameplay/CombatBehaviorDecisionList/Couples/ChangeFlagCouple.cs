/// <summary>
/// Carries out a change-flag decision once it is chosen. After the base linker's Choose, it adds
/// the decision's flags to the controller, then runs each of the decision's actions in list order,
/// passing them the handler.
/// </summary>
public class ChangeFlagDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }
    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        ChangeFlagDecision flagDecision = decision as ChangeFlagDecision;
        controller.AddFlags(flagDecision.flagsToApply);
        for (int i = 0; i < flagDecision.actionsToDo.Count; i++)
        {
            flagDecision.actionsToDo[i].Action(handler);
        }
    }
}
