/*
 * Passes when the registered controllers of one category, filtered by required and excluded tags,
 * are either all gone or present at least once. It ignores the target and keeps no state for each
 * owner.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;

public class AliveEnemiesConditionData : GenericCombatDecisionConditionData
{
    public class EmptyData : ConditionTempData
    {
    }

    public enum CheckType
    {
        ShouldAllBeDead,
        ShouldAtLeastBeOne
    }

    [RegisterControllerCategory]
    public string controllerType = "None";

    [ControllerTagsList]
    public List<string> controllerTags = new List<string>();
    [ControllerTagsList]
    public List<string> excludeControllerTags = new List<string>();

    public CheckType checkType;

    /// <summary>
    /// The registry query fills this list and it is reused between calls; only the returned count
    /// is read.
    /// </summary>
    private List<MagicCustomController> buffer = new List<MagicCustomController>();

    public override Type TempDataType
    {
        get
        {
            return typeof(EmptyData);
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
        switch (checkType)
        {
            // Passes when the query returns at least one controller.
            case CheckType.ShouldAtLeastBeOne:
                return SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeWithTag(controllerType, controllerTags, excludeControllerTags, buffer) > 0;
            // Also the fallback case: passes only when the count is zero or less.
            case CheckType.ShouldAllBeDead:
            default:
                return SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeWithTag(controllerType, controllerTags, excludeControllerTags, buffer) <= 0;
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        
    }
}
