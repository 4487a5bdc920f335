/*
 * Updatable action that sets a gameplay sound parameter to one named value at launch and to
 * another when the action ends.
 */
using UnityEngine;
using Magic.StateMachine;

public class UpdatableChangeGameplaySoundParamAction : UpdatableGameAction
{
    [GameplaySoundParam]
    public string paramToChange;
    public string ValueToSet;
    public string ValueToSetAtEnd;

    bool ParamIsSet { get => !string.IsNullOrEmpty(paramToChange) && paramToChange != "None"; }

    string[] PossibleValues
    {
        get
        {
            var param = GameplaySoundParamsList.Instance.GetParam(paramToChange);
            if (param != null)
            {
                return param.possibleValues;
            }
            return new string[0];
        }
    }

    public override object GetParam(MonoBehaviour actionCaller)
    {
        // No per-launch state is needed, so the end callback gets null.
        return null;
    }

    public override bool EveryFrame()
    {
        return false;
    }

    public override DelayableManager.DelayableData Launch(MonoBehaviour actionCaller)
    {
        // While sound actions are refused, nothing is launched and null is returned.
        if (!MagicAudio.singleton.canSendSoundAction)
            return null;

        var data = base.Launch(actionCaller);
        // Set after the base launch has produced its data.
        GameplaySoundParamsManager.SetCustomParamValue(paramToChange, ValueToSet);
        return data;
    }

    public override void PerformActionAtEnd(object param, float totalTime)
    {
        // If sound actions are refused at the end, the end value is not applied and the base end
        // step is skipped as well.
        if (!MagicAudio.singleton.canSendSoundAction)
            return;

        base.PerformActionAtEnd(param, totalTime);
        GameplaySoundParamsManager.SetCustomParamValue(paramToChange, ValueToSetAtEnd);
    }
}
