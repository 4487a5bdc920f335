/*
 * Picks one candidate uniformly at random and leaves the target reset when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomTargetChooser : TargetChooser
{
    public override void ChooseTarget(TargetingHandler targetingHandler, List<TargetingHandler.Target> potentialTargets, ref TargetingHandler.Target target)
    {
        target.Reset();

        if (potentialTargets.Count > 0)
        {
            // Integer Random.Range excludes Count, so the index stays in bounds.
            target = potentialTargets[Random.Range(0, potentialTargets.Count)];
        }
    }
}
