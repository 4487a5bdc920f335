/*
 * Appends every registered controller within radius of the handler's center as a new target. It
 * only adds and never removes, and the same-floor option limits the vertical gap to maxYDiff.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetControllerInRadiusFindCondition : TargetFindCondition
{
    public float radius = 50f;
    public bool onlyOnSameFloor;
    public float maxYDiff = 2f;
    public override void FillTargets(TargetingHandler targetingHandler, ref List<TargetingHandler.Target> targets)
    {
        List<MagicCustomController> allControllers =
            SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerInRadius(radius, targetingHandler.GetCenter(), false);

        for (int i = 0; i < allControllers.Count; i++)
        {
            // Uses transform positions, not the center used for the radius. For example, owner y 3
            // and other y 4.5 with maxYDiff 2 is kept, while y 5.5 is not.
            if (!onlyOnSameFloor || Mathf.Abs(targetingHandler.controller.transform.position.y - allControllers[i].transform.position.y) <= maxYDiff)
            {
                targets.Add(new TargetingHandler.Target(allControllers[i].gameObject, allControllers[i]));
            }
        }
    }
}
