/*
 * Supplies flying movement for a controller: NormalMovement turns horizontal and vertical inputs
 * into one movement vector scaled by per-axis speeds, and mirrors the horizontal speed into the
 * animator. SetThisFlags refreshes both the base movement data and the fly-specific data list from
 * the same flags, so both follow the active flag set.
 */
using MagicLib;
using System;
using UnityEngine;

public class FlyControllerMovement : BaseControllerMovement, IFlagable
{
    [Serializable]
    public class FlyControllerMovementCouple : FlagDataCouple<FlyMovementData>
    {
    }
    [Serializable]
    public class FlyControllerMovementFlagToData : FlagToDataList<FlyMovementData, FlyControllerMovementCouple>
    {
    }

    /// <summary>
    /// Per-flag fly data. NormalMovement reads its speeds from the base allData instead;
    /// FlyRoamingHandler reads speedY from here.
    /// </summary>
    public FlyControllerMovementFlagToData allFlyData = new FlyControllerMovementFlagToData();

    public ControllerAnimation controllerAnimation = null;

    public override void NormalMovement(float horizontal, float vertical = 0, float overrideSpeedX = -1, float overrideSpeedY = -1)
    {
        if(CanPerformNormalMovement < 0)
        {
            return;
        }
        // When the configured horizontal speed is zero or less, the call does nothing even if an
        // override is passed; it only resets the animator's desired speed to 0.
        if (allData.CurrentData.speedXHandle.GetValue(controller) <= 0)
        {
            if (controllerAnimation != null)
            {
                controllerAnimation.SetFloat(AnimToHashCode.desiredSpeedX, 0);
            }
            return;
        }

        // A negative override means the configured speed is used. Example: horizontal 1, vertical
        // -0.5, speeds 4 and 2 give (4, -1) before GetOverridedSpeed adjusts them.
        float speedXMove = overrideSpeedX >= 0 ? overrideSpeedX : allData.CurrentData.speedXHandle.GetValue(controller);
        speedXMove = GetOverridedSpeed(speedXMove);

        float speedYMove = overrideSpeedY >= 0 ? overrideSpeedY : allData.CurrentData.speedYHandle.GetValue(controller);
        speedYMove = GetOverridedSpeed(speedYMove);
        if (controllerAnimation != null)
        {
            controllerAnimation.SetFloat(AnimToHashCode.desiredSpeedX, speedXMove);
        }
        AddMovement(horizontal * Vector2.right * speedXMove + vertical * Vector2.up * speedYMove);
    }
    public override void SetThisFlags(System.Collections.Generic.List<Flag> flags)
    {
        base.SetThisFlags(flags);
        allFlyData.RefreshCurrentDataFromFlags(flags);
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
