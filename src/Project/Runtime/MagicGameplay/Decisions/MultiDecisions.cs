/*
 * A decision that bundles an ordered list of sub decisions. When chosen, the first sub decision is
 * chosen through the handler straight away and each later one is added as a forced decision, in
 * list order. An empty list does nothing beyond the base Choose. In the editor, each sub decision
 * added last is flagged for a light inspector display.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
public class MultiDecisionsLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision,
        GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        MultiDecisions data = decision as MultiDecisions;
        // An empty list stops here, so neither a choice nor a forced decision is made.
        if (data.subDecisions.Count == 0)
        {
            return;
        }
        //  the first sub decision in the list is chosen by default
        handler.ChooseDecision(data.subDecisions[0], false);

        //  The others are forced for the next decisions
        for (int i = 1; i < data.subDecisions.Count; i++)
        {
            // Added from index 1 upward, so the forced decisions follow the list order.
            handler.AddForcedDecisions(data.subDecisions[i]);
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }
}


[System.Serializable]
public class MultiDecisions : GenericCombatBehaviorHandler.GenericAttackDecision<MultiDecisionsLink>
{
    /// <summary>
    /// Odin serialization lets this list hold different concrete decision subclasses behind the
    /// abstract element type.
    /// </summary>
    [OdinSerialize]
    public List<GenericCombatBehaviorHandler.GenericAttackDecision> subDecisions =
        new List<GenericCombatBehaviorHandler.GenericAttackDecision>();

    public override string DescriptionPrefix => "Multi decisions";

    GenericCombatBehaviorHandler.GenericAttackDecision CustomAddFunction()
    {
        return null;
    }

    private void OnSubDecisionListChanged() // hide in inspector subdecision added
    {
        if (subDecisions.Count == 0)
        {
            return;
        }

        // Only the last element is flagged, as that is where a newly added sub decision lands.
        subDecisions[subDecisions.Count - 1].lightInspectorDisplay = true;
    }
}
