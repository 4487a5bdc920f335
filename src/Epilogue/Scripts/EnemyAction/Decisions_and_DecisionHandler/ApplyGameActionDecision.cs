/*
 * An attack decision whose link runs the base choice logic when the decision is chosen. It then
 * runs each listed GameAction, in order, against the choosing combat handler.
 */
using System.Collections.Generic;
using UnityEngine;

public class ApplyGameActionDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);

        ApplyGameActionDecision applyGameActionDecision = decision as ApplyGameActionDecision;
        for (int i = 0; i < applyGameActionDecision.actionsToDo.Count; i++)
        {
            // Entries that test false, such as empty slots in the list, are skipped.
            if (applyGameActionDecision.actionsToDo[i])
            {
                applyGameActionDecision.actionsToDo[i].Action(handler);
            }
        }
    }
}

[System.Serializable]
public class ApplyGameActionDecision : GenericCombatBehaviorHandler.GenericAttackDecision<ApplyGameActionDecisionLink>
{
    /// <summary>
    /// Run in list order; with an empty list, choosing this decision does only the base behavior.
    /// </summary>
    public List<GameAction> actionsToDo = new List<GameAction>();

    public override string DescriptionPrefix => "Apply GameAction";
}
