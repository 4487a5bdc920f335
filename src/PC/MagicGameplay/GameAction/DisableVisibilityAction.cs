/*
 * Switches player detection on or off on the calling behaviour's controller, and can set the
 * opposite state after a delay.
 */
using Magic.Helpers;
using UnityEngine;

public class DisableVisibilityAction : GameAction
{
    public enum DisableOrEnable
    {
        Enable,
        Disable
    }
    public DisableOrEnable toDo = DisableOrEnable.Disable;
    public bool reverseAfterSomeTime = true;
    public float timeBeforeReverse = 1f;

    public override void Action(MonoBehaviour actionCaller)
    {
        // Nothing happens unless the caller is a MagicBehavior whose controller has a
        // PlayerDetectorBehavior.
        if (actionCaller != null && actionCaller is MagicBehavior)
        {
            MagicCustomController control = (actionCaller as MagicBehavior).controller;
            if (control)
            {
                PlayerDetectorBehavior pd = null;
                if (control.TryGetSpecificBehavior(ref pd))
                {
                    pd.DetectionEnable = toDo == DisableOrEnable.Enable ? true : false;
                    ClearIfNeeded(pd);
                   
                    if (reverseAfterSomeTime)
                    {
                        // After timeBeforeReverse seconds the opposite state is applied, so
                        // Disable with 1f re-enables detection one second later.
                        Magic.Helpers.MagicUtility.RunAfter(()=> { 
                            pd.DetectionEnable = toDo == DisableOrEnable.Enable ? false : true; 
                            ClearIfNeeded(pd);
                            }, timeBeforeReverse);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Disabling also drops every tracked player so no stale target remains; enabling leaves the
    /// list as it is.
    /// </summary>
    static void ClearIfNeeded(PlayerDetectorBehavior pd)
    {
        if (!pd.DetectionEnable)
            pd.ClearAllPlayers();
    }

}
