/*
 * Lets the owner's HealEnemiesBehavior decide whether this condition holds. Init looks that
 * behavior up on the owner, and both CanBeDoneNow and CouldBeDoneInFuture return whether it
 * reports that it needs to be interrupted, ignoring the target.
 */
using Magic.Helpers;
using System;

public class HealthAlliesConditionData : GenericCombatDecisionConditionData
{
   
    public class HealthAlliesConditionTempData : ConditionTempData
    {
        public HealEnemiesBehavior healBehavior;
    }

    public override Type TempDataType
    {
        get
        {
            return typeof(HealthAlliesConditionTempData);
        }
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is HealthAlliesConditionTempData))
        {
            return false;
        }
        HealthAlliesConditionTempData healthData = (data as HealthAlliesConditionTempData);

        // healBehavior is set only in Init, so Init must run before this check.
        return healthData.healBehavior.NeedToBeInterupted();
    }

    public override bool Choose(ConditionTempData data)
    {
        return true;
    }

    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        return CanBeDoneNow(data, target);
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is HealthAlliesConditionTempData))
        {
            return;
        }
        HealthAlliesConditionTempData healthData = (data as HealthAlliesConditionTempData);
        owner.TryGetSpecificBehavior(ref healthData.healBehavior);
    }
}
