/*
 * Passes while the owner's TargetingHandler holds at least one current target, and can recollect
 * targets with the configured TargetingHandlerData on every check; the target argument is not
 * used. Init caches the handler and the owner.
 */
using Magic.Helpers;
using System;

public class TargetInTargetingHandlerConditionData : GenericCombatDecisionConditionData
{
    public bool refreshTarget = false;
    /// <summary>
    /// Settings passed to CollectTargets when refreshTarget is on.
    /// </summary>
    public TargetingHandlerData targetingHandlerData;


    public class TargetInTargetingHandlerTempData : ConditionTempData
    {
        public TargetingHandler targetingHandler;
        public MagicCustomController controller;
    }

    public override Type TempDataType
    {
        get
        {
            return typeof(TargetInTargetingHandlerTempData);
        }
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        return CouldBeDoneInFuture(data, target);
    }

    public override bool Choose(ConditionTempData data)
    {
        return true;
    }

    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is TargetInTargetingHandlerTempData))
        {
            return false;
        }
        TargetInTargetingHandlerTempData salvoData = (data as TargetInTargetingHandlerTempData);

        // Recollection runs on every evaluation, CanBeDoneNow included, so turning it on rescans
        // each time the decision is queried.
        if(refreshTarget)
        {
            salvoData.targetingHandler.CollectTargets(targetingHandlerData);
        }

        // Fails when there are zero current targets.
        return salvoData.targetingHandler.CurrentTargets.Count > 0;
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is TargetInTargetingHandlerTempData))
            return;

        TargetInTargetingHandlerTempData salvoData = (data as TargetInTargetingHandlerTempData);
        owner.TryGetSpecificBehavior(ref salvoData.targetingHandler);
        salvoData.controller = owner;
    }
}
