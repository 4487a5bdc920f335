/*
 * Variant of the updatable sound action that sets the held event's stringParam to the controller's
 * speed on every frame.
 */
using FMOD.Studio;
using UnityEngine;

public class PlayUpdatableSoundActionSpeedParam : PlayUpdatableSoundAction
{
    public string stringParam = "speed";

    public override bool EveryFrame()
    {
        return true;
    }

    public override void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
        base.PerformActionEveryFrame(param, remainingTime, totalTime);

        var myParam = param as PlayUpdatableSoundParams;
        // Requires GetParam to have found a movement behavior and a held instance started with
        // stopStartEventOnExit.
        myParam.evtInstance.setParameterByName(stringParam, myParam.movement.Velocity.magnitude);
    }
}
