/*
 * A combat decision that, when chosen, makes the controller's targeting handler collect targets.
 * It uses the decision's own targeting data when set and the handler's defaults otherwise. The
 * link finds the handler among the controller's children the first time it is needed.
 */
using UnityEngine;
using UnityEditor;
using Magic.Helpers;
using System;
using Sirenix.Serialization;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class GetTargetDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public TargetingHandler targetingHandler;

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        GetTargetDecision getTargetDecision = decision as GetTargetDecision;
        // A decision left without targeting data falls back to the parameterless overload.
        if (getTargetDecision.targetData != null)
        {
            targetingHandler.CollectTargets(getTargetDecision.targetData);
        }
        else
        {
            targetingHandler.CollectTargets();
        }
    }
    protected override void LinkAllDependencies()
    {
        // A handler assigned beforehand is kept, and the child search runs only when the field is
        // empty.
        if (targetingHandler == null)
        {
            targetingHandler = controller.GetComponentInChildren<TargetingHandler>();
        }
    }
}


[Serializable]
public class GetTargetDecision : GenericCombatBehaviorHandler.GenericAttackDecision<GetTargetDecisionLink>
{
    public override string DescriptionPrefix => "Get Target";

    public TargetingHandlerData targetData;
}
