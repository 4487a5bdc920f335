/*
 * Allows a summon decision only while the owner's spawn counter reports fewer spawned enemies than
 * maxCount. CouldBeDoneInFuture always passes, so the decision waits instead of being ruled out.
 */
using System;
using UnityEngine;
using Magic.Helpers;

public class MaxCountSummonerConditionData : GenericCombatDecisionConditionData
{
    public int maxCount = 3;

    /// <summary>
    /// Stored on the asset itself and not in temp data, so each Init replaces it with the handler
    /// of the owner initialized last.
    /// </summary>
    private CountSpawnEnnemiesHandler countSpawnEnnemies;

    public override Type TempDataType
    {
        get
        {
            return typeof(ConditionTempData);
        }
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        if(countSpawnEnnemies == null)
        {
            // Logs an error when Init found no handler on the owner.
            MagicDebug.DebugLogError("countSpawnEnnemies bhv is null, add it to your enemy", null);
        }
        // The test is strict: with maxCount 3, two spawned enemies pass and three fail.
        return countSpawnEnnemies.GetNbEnnemiesSpawned() < maxCount;
    }

    public override bool Choose(ConditionTempData data)
    {
        return true;
    }

    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        return true;
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        // Cleared before the lookup so the field never keeps an earlier owner's handler.
        countSpawnEnnemies = null;
        owner.TryGetSpecificBehavior<CountSpawnEnnemiesHandler>(ref countSpawnEnnemies);
    }
}
