/*
 * Removes the handler's own controller from the collected target list in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemoveSelfFromTargetFindCondition : TargetFindCondition
{
    public override void FillTargets(TargetingHandler targetingHandler, ref List<TargetingHandler.Target> targets)
    {
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i].controllerTarget == targetingHandler.controller)
            {
                targets.RemoveAt(i);
                // Stops after the first removal, so any duplicate entry of the owner further down
                // stays.
                return;
            }
        }
    }
}
