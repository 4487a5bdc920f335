/*
 * Holds flag-gated actions and either runs each allowed one or collects the actions a controller
 * currently qualifies for.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ActionIfFlagGroup {
    public GameActionIfFlag[] allActions;

    /// <summary> Only do if the controller contains a specific flag (needs a certain power) </summary>
    public void DoAllIfPossible (MagicCustomController controller, MonoBehaviour actionTarget) {
        // Without a controller nothing runs; null entries are skipped.
        if (!controller)
            return;
        for (int i = 0; i < allActions.Length; i++) {
            if (allActions[i] == null)
                continue;

            allActions[i].DoIfPossible(controller, actionTarget);
        }
    }

    public void GetAllPossibleActions (MagicCustomController controller, ref List<GameAction> possibleActions) {
        // The list is cleared first so it holds only this call's results; unlike DoIfPossible, an
        // entry with no needed flag is not collected.
        possibleActions.Clear();
        for (int i = 0; i < allActions.Length; i++) {
            if (allActions[i] == null)
                continue;

            if (allActions[i].neededFlag != null && controller.ContainsFlag(allActions[i].neededFlag)) {
                possibleActions.Add(allActions[i].action);
            }
        }
    }
}
