/*
 * Base game data for a combat decision condition. Each subclass names the type of its per-use temp
 * data, fills that data for an owner, and answers whether it can run now, could run later, and is
 * chosen.
 */
using System;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEditor;
public abstract class GenericCombatDecisionConditionData : GameData
{
    public class ConditionTempData
    {
    }

    public abstract Type TempDataType { get; }
    public abstract void Init(ConditionTempData data, MagicCustomController owner);
    /// <summary>
    /// Answers for the given target right now, where CouldBeDoneInFuture answers whether it may
    /// become possible later.
    /// </summary>
    public abstract bool CanBeDoneNow(ConditionTempData data, MagicCustomController target);
    public abstract bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target);
    public abstract bool Choose(ConditionTempData data);
}
