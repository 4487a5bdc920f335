using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Conditions run in list order on one shared list, so each sees the previous result.
/// </summary>
public abstract class TargetFindCondition : GameData
{
    // Fill targets with potential targets.
    public abstract void FillTargets(TargetingHandler targetingHandler, ref List<TargetingHandler.Target> targets);
}
