/*
 * Game action that sets a gameplay sound parameter to a chosen named value when triggered, through
 * GameplaySoundParamsManager.
 */
using UnityEngine;

public class ChangeGameplaySoundParamAction : GameAction
{
    [GameplaySoundParam]
    public string paramToChange;
    public string ValueToSet;

    public override void Action(MonoBehaviour actionCaller)
    {
        // Skipped entirely while the audio singleton refuses sound actions.
        if (!MagicAudio.singleton.canSendSoundAction)
            return;

        GameplaySoundParamsManager.SetCustomParamValue(paramToChange, ValueToSet);
    }

    /// <summary>
    /// A parameter named "None" counts as unset, like an empty one.
    /// </summary>
    bool ParamIsSet { get => !string.IsNullOrEmpty(paramToChange) && paramToChange != "None"; }

    string[] PossibleValues
    {
        get
        {
            var param = GameplaySoundParamsList.Instance.GetParam(paramToChange);
            if(param != null)
            {
                return param.possibleValues;
            }
            // Unknown parameters yield an empty list rather than null.
            return new string[0];
        }
    }
}
