/*
 * Freezes normal movement while a configured input is held and the controller is grounded or
 * handling a wall. It decrements the movement's CanPerformNormalMovement counter once when a hold
 * begins and increments it once when the hold ends. needToReset records that one decrement is
 * outstanding, which keeps the counter balanced across frames; IsHolding exposes that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StopMovementHandler : MagicBehavior, IOnUpdate, IFlagable
{
    public StopMovementFlagToData allData = new StopMovementFlagToData();
    [Serializable]
    public class StopMovementFlagToData : FlagToDataList<GameplayInputNameData, StopMovementCouple> { }
    [Serializable]
    public class StopMovementCouple : FlagDataCouple<GameplayInputNameData> { }
    public GenericInputHandler input;
    public ControllerMovement move;
    public StickOnWallHandler stickW;

    /// <summary>
    /// True exactly while this handler owes one increment back to CanPerformNormalMovement.
    /// </summary>
    bool needToReset;
    public void OnUpdate()
    {
        if (input.GetInputValue(allData.CurrentData.StopMoveInputValue) 
            && (move.GetIsGrounded() || (stickW && stickW.IsHandlingWall)))
        {
            // Decrements only on the first frame of a hold; doing it every frame would need as
            // many increments to undo.
            if (!needToReset)
            {
                move.CanPerformNormalMovement--;
            }

            needToReset = true;

            if (stickW && stickW.anim)
            {
                // Zeroes the wall animator's desiredSpeedX on each frame of the hold.
                stickW.anim.SetFloat(AnimToHashCode.desiredSpeedX, 0);
            }
        }
        else if(needToReset)
        {
            // Releasing the input, or leaving both ground and wall, returns the single count taken
            // at the start of the hold.
            if (needToReset)
                move.CanPerformNormalMovement++;

            needToReset = false;
        }
    }

  
    public bool IsHolding()
    {
        return needToReset; 
    }

    protected override void LinkAllDependencies()
    {
        if (input == null)
        {
            input = controller.GetComponentInChildren<GenericInputHandler>();
        }
        if (move == null)
        {
            move = controller.GetComponentInChildren<ControllerMovement>();
        }
        if (stickW == null)
        {
            stickW = controller.GetComponentInChildren<StickOnWallHandler>();
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
}
