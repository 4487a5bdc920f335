/*
 * Hides the caller's controller graphics through ControllerAnimation.DisableRenderersAndLock, and
 * ignores callers that are not a MagicBehavior or that lack a ControllerAnimation.
 */
using System;
using UnityEngine;

[Serializable]
public class DisableGraphicAction : GameAction
{
    public override void Action(MonoBehaviour actionCaller)
    {
        MagicBehavior actionCallerAsMagicBehavior = actionCaller as MagicBehavior;
        if (actionCallerAsMagicBehavior != null)
        {
            ControllerAnimation conAnim;
            if (actionCallerAsMagicBehavior.controller.TryGetSpecificBehavior(out conAnim))
            {
                conAnim.DisableRenderersAndLock();
            }
        }
    }
    
}
