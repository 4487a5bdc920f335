/*
 * Copies the status that owns this action from the caller onto nearby controllers. The call rolls
 * against chanceToSpread, then resolves the caller's controller. It fetches that controller's
 * StatusBehavior and TargetingHandler, adding a temporary handler when none exists. It finds the
 * status instance holding this action, then registers that status's data, chances and upgrade ids
 * on every collected target's StatusBehavior. Stack count and remaining time come from the source
 * instance as the two transfer flags choose, and any exception is caught and logged instead of
 * leaving Action.
 */
using System;
using Magic.Helpers;
using UnityEngine;

public class SpreadStatusGameAction : GameAction
{
    #region Public Fields

    /// <summary>
    /// Compared against one roll per call; at 1 no roll can exceed it, so the spread always goes
    /// ahead.
    /// </summary>
    [Range(0f, 1f)] public float chanceToSpread = 1f;
    public TargetingHandlerData targetingHandlerData;
    /// <summary>
    /// When false, each target receives a single stack instead of the source's full count.
    /// </summary>
    public bool transferAllStacks = true;
    /// <summary>
    /// When false, 0 is passed as RegisterEffect's specificStartTime instead of the source
    /// countdown.
    /// </summary>
    public bool transferRemainingTime;


    #endregion

    #region MagicBehavior Functions

    /// <summary>
    /// Action function to be defined in child class.
    /// </summary>
    /// <param name="actionCaller"></param>
    public override void Action(MonoBehaviour actionCaller)
    {
        try
        {
            // Random.Range with floats can return either end, so a roll of 0.5 against a chance of
            // 0.3 skips the spread.
            if (UnityEngine.Random.Range(0f, 1f) > chanceToSpread)
            {
                return;
            }

            MagicCustomController controller = GetMagicCustomController(actionCaller);
            if (controller == null)
            {
                MagicDebug.DebugLogError("Calling from a non MagicCustomController nor a MagicBehavior, can't execute spread actions.", this);
                return;
            }

            StatusBehavior statusBehaviour = null;
            TargetingHandler handler = null;
            // Each lookup leaves its out value null when the controller lacks that behaviour; only
            // the status manager is required, since a missing handler is created below.
            controller.TryGetSpecificBehavior(out handler);
            controller.TryGetSpecificBehavior(out statusBehaviour);

            if (statusBehaviour == null)
            {
                MagicDebug.DebugLogError("No status manager on action caller, can't execute spread actions.", this);
                return;
            }

            bool isHandlerTemporary = false;
            // If no targeting handler, we add one.
            if (handler == null)
            {
                // The component goes on the caller's GameObject and gets the controller's move
                // handler before targets are collected; isHandlerTemporary marks it for removal
                // after the loop.
                handler = actionCaller.gameObject.AddComponent(typeof(TargetingHandler)) as TargetingHandler;
                controller.TryGetSpecificBehavior(out handler.moveHandler);
                isHandlerTemporary = true;
            }

            // Looks through over-time statuses for the instance that owns this GameAction; its
            // data, stacks, countdown, chances and upgrades are what gets copied.
            GenericStatusBehavior statusAssociatedToMe = statusBehaviour.TryGetMyBehavior(this);
            if (statusAssociatedToMe == null)
            {
                MagicDebug.DebugLogError($"No status instance found for spread action.", this);
                return;
            }


            // A TargetingHandlerData asset replaces the handler's own collection settings; Unity's
            // bool conversion treats an unassigned asset as absent.
            if (targetingHandlerData)
            {
                handler.CollectTargets(targetingHandlerData);
            }
            else
            {
                handler.CollectTargets();
            }

            foreach (TargetingHandler.Target currentTarget in handler.CurrentTargets)
            {
                // Skips empty targets and the caller itself, so the status never spreads back onto
                // its owner.
                if (currentTarget.controllerTarget == null || currentTarget.controllerTarget == controller)
                {
                    continue;
                }

                StatusBehavior targetStatusManager = null;
                currentTarget.controllerTarget.TryGetSpecificBehavior(out targetStatusManager);

                if (targetStatusManager == null)
                {
                    continue;
                }
                // A source at 3 stacks gives 3 to each target with transferAllStacks, otherwise 1.
                int stacksToTransfer = transferAllStacks ? statusAssociatedToMe.NbStacks : 1;
                float remainingTimeAfterTransfer = transferRemainingTime ? statusAssociatedToMe.CountDown : 0;
                // RegisterEffect may merge this into an existing instance on the target by the
                // status's own rules, or drop it if the target resists.
                targetStatusManager.RegisterEffect(statusAssociatedToMe.MyStatuData, remainingTimeAfterTransfer, null, statusAssociatedToMe.CurrentStatusChances, stacksToTransfer, false, statusAssociatedToMe.activatedUpgradesId);
            }

            if (isHandlerTemporary)
            {
                // Only a handler added above is destroyed; one that already belonged to the
                // controller stays.
                UnityEngine.Object.Destroy(handler);
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }
    }

    /// <summary>
    /// Grab Magic Custom Controller from action caller.
    /// </summary>
    /// <param name="actionCaller"></param>
    /// <returns></returns>
    private MagicCustomController GetMagicCustomController(MonoBehaviour actionCaller)
    {
        // Ok my friend we have several options:
        //1. action caller is the controller.
        MagicCustomController mcc = actionCaller as MagicCustomController;
        // Unity's null check covers both a failed cast and a destroyed object.
        if (mcc != null)
        {
            return mcc;
        }

        //2. action caller is a behaviour.
        MagicBehavior mb = actionCaller as MagicBehavior;
        if (mb != null)
        {
            return mb.controller;
        }
        // Any other MonoBehaviour yields null, which Action logs before giving up.
        return null;
    }

    #endregion
}
