/*
 * Game action that removes statuses from a StatusBehavior, immediately or after a delay. It
 * removes either every dispelable status or those whose data is in the list. The StatusBehavior is
 * the caller itself, or is fetched from the caller's controller.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class Status_DispelStatus_Action : GameAction
{
    public List<GenericStatusData> statusToDispel = new List<GenericStatusData>();
    public float timeDelay;
    public bool cancelAll;
    public override void Action(MonoBehaviour actionCaller)
    {
        StatusBehavior statusManager = GetStatusManager(actionCaller);
        if (statusManager == null)
        {
            MagicDebug.DebugLogError("Can't execute action from a non status behavior !",this);
            return;
        }

        if (timeDelay == 0)
        {
            CancelStatusEffects(statusManager);
            return;
        }

        // The manager is captured now, but which statuses match is decided when the delay ends.
        MagicUtility.RunAfter(() => { CancelStatusEffects(statusManager); }, timeDelay);

    }

    private void CancelStatusEffects(StatusBehavior statusManager)
    {
        // Count is read on every pass because Unregister can shrink AllEffects.
        for (int i = 0; i < statusManager.AllEffects.Count; i++)
        {
            // cancelAll ignores the list and uses each status's isDispelable flag.
            if (cancelAll ? statusManager.AllEffects[i].MyStatuData.isDispelable : statusToDispel.Contains(statusManager.AllEffects[i].MyStatuData))
            {
                statusManager.Unregister(statusManager.AllEffects[i]);
                // Steps back so that, when Unregister removes the status from AllEffects, the
                // status shifted into slot i is still checked.
                i--;
            }
        }
    }
    
    private StatusBehavior GetStatusManager(MonoBehaviour actionCaller)
    {
        StatusBehavior statusManager = null;
        // Returns null when the caller is none of these types or its controller has no
        // StatusBehavior.
        if (actionCaller is StatusBehavior returnBehavior)
        {
            return returnBehavior;
        }

        if (actionCaller is MagicBehavior magicBeh)
        {
            magicBeh.controller.TryGetSpecificBehavior(out statusManager);
        } else if (actionCaller is MagicCustomController magicController)
        {
            magicController.TryGetSpecificBehavior(out statusManager);
        }

        return statusManager;
    }
}
