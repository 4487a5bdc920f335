/*
 * A status asset and a list of upgrade ids, checked against a status behavior's activated upgrades
 * in AND or OR mode.
 */
using System.Collections.Generic;

[System.Serializable]
public class StatusUpgradeList
{
    public enum ECheckBehavior
    {
        AND,
        OR
    }
    
    public GenericStatusData statusData;

    [StatusUpgradesId]
    public List<int> upgradesIds = new List<int>();

    public bool CheckHasUpgrade(GenericStatusBehavior status, ECheckBehavior checkBehavior)
    {
        if (statusData == null || status == null)
        {
            // With no status or data, the check passes only when no ids are required.
            return upgradesIds.Count == 0;
        }
        
        foreach (int upgradeId in upgradesIds)
        {
            bool hasUpgrade = status.activatedUpgradesId.Contains(upgradeId);

            if (checkBehavior == ECheckBehavior.OR && hasUpgrade)
            {
                return true;
            }
            
            if (checkBehavior == ECheckBehavior.AND && !hasUpgrade)
            {
                return false;
            }
        }

        // After the loop, AND means every id was found, while OR means none was, which passes only
        // for an empty list; e.g. OR with ids 3 and 5 and only 5 active returns true at 5.
        return checkBehavior == ECheckBehavior.AND || upgradesIds.Count == 0;
    }
}
