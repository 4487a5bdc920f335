/*
 * Tags a controller with a named value of a gameplay sound parameter, read by PlaySoundOnHit for
 * its attacker and receiver parameters.
 */
using UnityEngine;

public class SoundEmitter : MagicBehavior
{
    [GameplaySoundParam]
    public string emitterType;
    public string emitter;

    /// <summary>
    /// "None" counts as no parameter chosen.
    /// </summary>
    bool ParamIsSet { get => !string.IsNullOrEmpty(emitterType) && emitterType != "None"; }

    string[] PossibleValues
    {
        get
        {
            var param = GameplaySoundParamsList.Instance.GetParam(emitterType);
            if (param != null)
            {
                return param.possibleValues;
            }
            return new string[0];
        }
    }

    protected override void LinkAllDependencies()
    {

    }
}
