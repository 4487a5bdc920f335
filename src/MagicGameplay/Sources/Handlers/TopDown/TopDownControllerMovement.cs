/*
 * Top-down movement that adds a vertical component to the base controller movement. NormalMovement
 * returns early when CanPerformNormalMovement is negative or the base data's x speed is zero or
 * less. Otherwise it builds a vector from horizontal speed and the top-down data's vertical speed,
 * each replaceable by an override, and passes it to AddMovement. SetThisFlags refreshes both the
 * base data and the top-down data from the same flags.
 */
using Magic;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TopDownControllerMovement : BaseControllerMovement, IFlagable
{
    public FlagToData allTopDownData = new FlagToData();
    [Serializable]
    public class FlagToData : FlagToDataList<TopDownMovementData, Couple> { }
    [Serializable]
    public class Couple : FlagDataCouple<TopDownMovementData> { }

    public ControllerAnimation controllerAnimation;
    public override void NormalMovement(float horizontal, float vertical = 0, float overrideSpeedX = -1, float overrideSpeedY = - 1)
    {
        if (CanPerformNormalMovement < 0)
        {
            return;
        }
        // A zero or negative x speed from the data also sets desiredSpeedX to 0, which stops the
        // animation speed.
        if(allData.CurrentData.speedXHandle.GetValue(controller) <=0)
        {
            controllerAnimation.SetFloat(AnimToHashCode.desiredSpeedX, 0);

            return;
        }
        // An override of 0 or more replaces the data value, so -1 means use the data and 0 means
        // no horizontal speed; the result then goes through GetOverridedSpeed.
        float resultSpeedX = overrideSpeedX >= 0 ? overrideSpeedX : allData.CurrentData.speedXHandle.GetValue(controller);
        resultSpeedX = GetOverridedSpeed(resultSpeedX);


        if (controllerAnimation != null)
        {
            controllerAnimation.SetFloat(AnimToHashCode.desiredSpeedX, resultSpeedX);
        }
        // Example: horizontal 1, vertical -0.5, x speed 4 and speedY 5 give a movement of (4,
        // -2.5).
        AddMovement(horizontal * Vector2.right * resultSpeedX + vertical * Vector2.up * (overrideSpeedY >= 0 ? overrideSpeedY : allTopDownData.CurrentData.speedY));  
    }

    public override void SetThisFlags(List<Flag> flags)
    {
        base.SetThisFlags(flags);
        allTopDownData.RefreshCurrentDataFromFlags(flags);
    }
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (controllerAnimation == null)
        {
            controllerAnimation = controller.transform.GetComponentInChildren<ControllerAnimation>();
        }
    }
}
