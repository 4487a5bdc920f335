/*
 * Filters targets in place by health. It keeps those at or above the threshold, at or below it, or
 * those not dead, and always removes targets without a health manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetHPFindCondition : TargetFindCondition
{
    public enum EHpCheck
    {
        ABOVE_THRESHOLD,
        UNDER_THRESHOLD,
        NOT_DEAD,
    }
    public EHpCheck behaviour;
    [Range(0,1f)]
    public float threshold = 0.5f;

    public override void FillTargets(TargetingHandler targetingHandler, ref List<TargetingHandler.Target> targets)
    {
        // Iterates backward so RemoveAt does not skip the next entry.
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            TargetingHandler.Target target = targets[i];

            GenericControllerHealthManager healthManager = null;
            // controllerTarget must be non-null here, because it is dereferenced without a check.
            target.controllerTarget.TryGetSpecificBehavior(ref healthManager);
            bool respectCondition = true;

            if (healthManager == null)
            {
                respectCondition = false;
            }
            else
            {
                switch (behaviour)
                {
                    case EHpCheck.ABOVE_THRESHOLD:
                        // Both comparisons are inclusive. For example, with a threshold of 0.5, a
                        // ratio of exactly 0.5 passes both ABOVE_THRESHOLD and UNDER_THRESHOLD.
                        respectCondition = healthManager.LifeRatio >= threshold;
                        break;
                    case EHpCheck.UNDER_THRESHOLD:
                        respectCondition = healthManager.LifeRatio <= threshold;
                        break;
                    case EHpCheck.NOT_DEAD:
                        respectCondition = !healthManager.IsDead;
                        break;
                }
            }

            if (!respectCondition)
            {
                targets.RemoveAt(i);
            }
        }
    }
}
