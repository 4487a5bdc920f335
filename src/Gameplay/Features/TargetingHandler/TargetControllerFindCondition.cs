/*
 * Filters the collected targets in place. It drops entries with no controller and, when enabled,
 * controllers whose type is not listed or whose tags fail ContainsOneOf against the wanted tags.
 * Both enabled checks must pass for an entry to stay.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class TargetControllerFindCondition : TargetFindCondition
{
    public bool checkControllerType;
    [ControllerTypes] public List<string> wantedControllerTypes = new List<string>();

    public bool checkControllerTags;
    [ControllerTags] public List<string> wantedControllerTags = new List<string>();

    public override void FillTargets(TargetingHandler targetingHandler, ref List<TargetingHandler.Target> targets)
    {
        // Iterates backward so RemoveAt does not shift entries not yet visited.
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            MagicCustomController controller = targets[i].controllerTarget;
            bool respectCondition = true;

            if (controller == null)
            {
                respectCondition = false;
            }
            else
            {
                if (checkControllerType)
                {
                    // With the check on and an empty wanted list, every target is removed.
                    respectCondition = wantedControllerTypes.Contains(controller.controllerType);
                }

                // Tags are tested only if the type check passed; with both switches off, every
                // non-null controller is kept.
                if (respectCondition && checkControllerTags)
                {
                    respectCondition = wantedControllerTags.ContainsOneOf(controller.controllerTags);
                }
            }

            if (!respectCondition)
            {
                targets.RemoveAt(i);
            }
        }
    }
}
