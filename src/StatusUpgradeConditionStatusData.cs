/*
 * Condition that passes when the target's status holds the needed upgrades and none of the
 * forbidden ones, each list checked in its own AND or OR mode through StatusUpgradeList.
 */
using UnityEngine;

public class StatusUpgradeConditionStatusData : ConditionStatusData
{
    public ETarget target;
    
    public StatusUpgradeList neededUpgrades = new StatusUpgradeList();
    [Space]
    public StatusUpgradeList.ECheckBehavior neededCheckBehavior;
    
    [Space]
    
    public StatusUpgradeList.ECheckBehavior forbiddenCheckBehavior = StatusUpgradeList.ECheckBehavior.OR;
    public StatusUpgradeList forbiddenUpgrades = new StatusUpgradeList();
    
    public override bool IsConditionFullfilled(ConditionalStatusGameAction.ExecuteContext context)
    {
        // With both lists empty, the target is never looked up, so the condition passes even
        // without a target.
        if (neededUpgrades.upgradesIds.Count == 0 && forbiddenUpgrades.upgradesIds.Count == 0)
        {
            return true;
        }
        
        StatusBehavior beh = GetTargetStatusBehavior(target, context);

        if (beh == null)
        {
            return false;
        }
        
        GenericStatusBehavior statusFromNeededBeh = beh.GetBehaviorAssociatedWithData(neededUpgrades.statusData);
        // When the target lacks the status, CheckHasUpgrade passes only if neededUpgrades has no
        // ids.
        bool hasNeededUpgrade = neededUpgrades.CheckHasUpgrade(statusFromNeededBeh, neededCheckBehavior);
        
        GenericStatusBehavior statusFromForbiddenBeh = beh.GetBehaviorAssociatedWithData(forbiddenUpgrades.statusData);
        // The Count check keeps an empty forbidden list from forbidding, since CheckHasUpgrade
        // returns true for an empty list.
        bool hasForbiddenUpgrade = forbiddenUpgrades.upgradesIds.Count != 0 && forbiddenUpgrades.CheckHasUpgrade(statusFromForbiddenBeh, forbiddenCheckBehavior);
        
        return hasNeededUpgrade && !hasForbiddenUpgrade;
    }
}
