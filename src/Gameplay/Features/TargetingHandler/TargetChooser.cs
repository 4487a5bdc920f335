using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Choosers run once, after every find condition, on the resulting list.
/// </summary>
public abstract class TargetChooser : GameData
{
    // Choose one target in the list of potential targets and assign the target to the parameter.
    public abstract void ChooseTarget(TargetingHandler targetingHandler, List<TargetingHandler.Target> potentialTargets, ref TargetingHandler.Target target);
}
