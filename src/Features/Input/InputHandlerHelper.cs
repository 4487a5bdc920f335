/*
 * Maps between the game's int input types and Rewired actions through static methods. Each of them
 * forwards to an abstract override on the SingletonMagic singleton, so a concrete subclass
 * instance must exist before any call. Also holds the global input block, which reads true while
 * noInput is set or a cinematic is playing. AxisInputParameters carries the signed threshold used
 * by the axis checks.
 */
using UnityEngine;
using Rewired;

public abstract class InputHandlerHelper : SingletonMagic<InputHandlerHelper>
{
    public static bool noInput;
    public abstract InputAction InputTypeToRewiredActionToOverride(int type);
    public abstract int InputTypeToRewiredActionIDOverride(int inputID);
    public abstract int RewiredActionToInputTypeToOverride(InputAction action, bool hold = false);
    public abstract int RewiredActionToInputTypeToOverride(int actionID, bool hold = false);
    /// <summary>
    /// Setting this to false does not lift a cinematic block: the getter still returns true while
    /// CinematicManager.isInCinematic is set.
    /// </summary>
    public static bool NoInput
    {
        get
        {
            return noInput || CinematicManager.isInCinematic;
        }
        set
        {
            noInput = value;
        }
    }
    public static InputAction InputTypeToRewiredAction(int type)
    {
        return SingletonMagic<InputHandlerHelper>.singleton.InputTypeToRewiredActionToOverride(type);
    }
    public static int InputTypeToRewiredActionID(int inputID)
    {
        return SingletonMagic<InputHandlerHelper>.singleton.InputTypeToRewiredActionIDOverride(inputID);
    }
    public static int RewiredActionToInputType(InputAction action, bool hold = false)
    {
        return SingletonMagic<InputHandlerHelper>.singleton.RewiredActionToInputTypeToOverride(action, hold);
    }
    public static int RewiredActionToInputType(int actionID, bool hold = false)
    {
        return SingletonMagic<InputHandlerHelper>.singleton.RewiredActionToInputTypeToOverride(actionID, hold);
    }

    /// <summary>
    /// Checks only for a press on the current frame for the given Rewired player, and ignores
    /// NoInput.
    /// </summary>
    public static bool IsInputConditionRespected(int action, Player player)
    {
        return player.GetButtonDown(action);
    }
}

[System.Serializable]
public class AxisInputParameters
{
    [Tooltip("Exemple : for horizontal axis, 1 is right and -1 is left")]
    public float neededValue;

    public AxisInputParameters(float value)
    {
        neededValue = value;
    }
}
