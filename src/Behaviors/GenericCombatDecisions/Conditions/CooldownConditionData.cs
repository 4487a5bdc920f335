/*
 * Gates a decision on time: Choose records when the decision was picked, and CanBeDoneNow passes
 * once more than currentCooldown seconds of game time have gone by since then.
 */
using System;
using UnityEngine;

public class CooldownConditionData : GenericCombatDecisionConditionData
{
    public Vector2 cooldown = new Vector2(0.5f, 0.5f);
    public class CooldownConditionTempData : ConditionTempData
    {
        public float lastTimeAttacked;
        public float currentCooldown;
    }

    public override Type TempDataType
    {
        get
        {
            return typeof(CooldownConditionTempData);
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is CooldownConditionTempData))
        {
            return false;
        }
        CooldownConditionTempData cdData = (data as CooldownConditionTempData);
        // The comparison is strict: with lastTimeAttacked 10.0 and currentCooldown 0.5, the check
        // fails at time 10.5 and passes at 10.6.
        if ((Time.time - cdData.lastTimeAttacked) > cdData.currentCooldown)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Never rules the decision out for later; the wait only blocks CanBeDoneNow.
    /// </summary>
    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        return true;
    }

    public override bool Choose(ConditionTempData data)
    {
        if (!(data is CooldownConditionTempData))
        {
            return false;
        }
        CooldownConditionTempData cdData = (data as CooldownConditionTempData);
        // Starts the wait at the moment of selection.
        cdData.lastTimeAttacked = Time.time;

        return true;
    }
}
