/*
 * Pushes gameplay values into FMOD global parameters. Update counts down a timer and, when it runs
 * out, RefreshVariables writes the first player's speed and life ratio if those options are on.
 * The static helpers translate between a named value and its position in the parameter's
 * possibleValues list from GameplaySoundParamsList, and that position is what FMOD stores. For
 * example, with possibleValues {"Grass","Stone","Metal"}, setting "Stone" writes 1 and reading 1
 * back returns "Stone". The remaining fields hold filter entries and drawing settings.
 */
using UnityEngine;

public class GameplaySoundParamsManager : SingletonMagic<GameplaySoundParamsManager>
{
    [Header("Generic variables")]
    public float refreshVariablesEvery = 0.25f;
    private float nextVariableRefreshIn;

    public bool usePlayerLifeSoundVariable;
    [FMODUnity.ParamRef]
    public string playerLifeVariablename = "playerLife";

    public bool usePlayerSpeedSoundVariable;
    [FMODUnity.ParamRef]
    public string playerSpeedVariablename = "playerLife";

    public float maxDistanceSpace = 10f;

    [Space(10)]
    public AudioEventFilterAll[] audioEventFilltersAll = new AudioEventFilterAll[0];
    public enum FilterType { and, or }
    /// <summary>
    /// Chooses between and/or for combining the filter entries above.
    /// </summary>
    public FilterType filterType = FilterType.or;

    public bool drawSpacializationWire;
    public Color ColorMaxDistance;
    public Color ColorMinDistance;
    public bool drawIcon;

    [System.NonSerialized] public int DebugCount;

    public class GoAndEvt
    {
        public GameObject gameObject;
        public string eventName;
    }

    virtual public void Update()
    {
        // The timer starts at 0, which is not below zero, so the first refresh happens on the
        // second frame; after that one comes roughly every refreshVariablesEvery seconds plus one
        // frame.
        if(nextVariableRefreshIn < 0f)
        {
            RefreshVariables();
            nextVariableRefreshIn = refreshVariablesEvery;
        }
        else
        {
            nextVariableRefreshIn -= Time.deltaTime;
        }
    }

    protected virtual void RefreshVariables()
    {
        if (usePlayerLifeSoundVariable || usePlayerSpeedSoundVariable)
        {
            // Set player life parameter
            if (PlayerSpawner.SpawnedPlayers.Count > 0 && PlayerSpawner.GetFirstPlayer() != null)
            {
                var player = PlayerSpawner.GetFirstPlayer();
                if (usePlayerSpeedSoundVariable)
                {
                    // Speed is only written when the state check passes or a bumper is pushing the
                    // player; the base check accepts every state.
                    if (isInGoodStateSpeed(player.Statemachine) || player.movementHandler.IsUnderBumperInfluence)
                        MagicAudio.SetGlobalParameterValue(playerSpeedVariablename, player.movementHandler.Velocity.magnitude);
                }
                if (usePlayerLifeSoundVariable)
                {
                    MagicAudio.SetGlobalParameterValue(playerLifeVariablename, player.healthManager.LifeRatio);
                }
            }
        }
    }

    /// <summary>
    /// Override point for subclasses to restrict speed updates to certain states.
    /// </summary>
    virtual public bool isInGoodStateSpeed(Magic.StateMachine.StateMachine stateMachine) { return true; }


    // !!-------------------------!!
    // !! ALL THE TOOLS TO CHANGE !!
    // !! THE VARIABLES           !!
    // !!-------------------------!!

    public static void SetCustomParamValue(string param, string value)
    {
        var p = GameplaySoundParamsList.Instance.GetParam(param);
        if(p != null)
        {
            // Values not in the list, and unknown parameters, leave the FMOD parameter untouched.
            var index = System.Array.IndexOf(p.possibleValues, value);
            if(index >= 0)
                MagicAudio.SetGlobalParameterValue(param, index);
        }
    }

    public static float GetCustomParamValue(string param, string value)
    {
        var p = GameplaySoundParamsList.Instance.GetParam(param);
        if (p != null)
        {
            var index = System.Array.IndexOf(p.possibleValues, value);
            if (index >= 0)
                return index;
        }
        // A missing parameter or value returns 0, the same as the first listed value.
        return 0;
    }

    public static string GetCustomParamValue(string param)
    {
        var p = GameplaySoundParamsList.Instance.GetParam(param);
        if (p != null)
        {
            var index = MagicAudio.GetGlobalParameterValue(param);
            // The float from FMOD is cast to int, so 1.7 reads as index 1; out-of-range indices
            // and unknown parameters return an empty string.
            if(index < p.possibleValues.Length)
                return p.possibleValues[(int)index];
        }
        return "";
    }

    /// <summary>
    /// Returns the raw FMOD value without mapping it to a name, or 0 for parameters not in the
    /// list.
    /// </summary>
    public static float GetCustomParamValueIndex(string param)
    {
        if (GameplaySoundParamsList.Instance.GetParam(param) != null)
        {
            var index = MagicAudio.GetGlobalParameterValue(param);
            return index;
        }
        return 0;
    }
}
