/*
 * Matches the game's input types to Rewired actions and back by name. A type's position in
 * AllInputs.allValues gives its name in AllNames, and that name is looked up among Rewired's
 * actions.
 */
using Rewired;

// Rewired actions and the game's input types (MagicInputName) are matched by name
public class MagicInputHandlerHelper : InputHandlerHelper
{
    const string HoldSuffix = "Hold";

    public override InputAction InputTypeToRewiredActionToOverride(int type)
    {
        // With no names listed, or a type that isn't in allValues, the index is -1 and no action
        // is returned.
        int index = AllInputs.AllNames.Count > 0 ? AllInputs.allValues.IndexOf(type) : -1;
        if (index < 0)
        {
            return null;
        }
        string name = AllInputs.AllNames[index];
        InputAction action = ReInput.mapping.GetAction(name);
        // A type named with the Hold suffix and no action of its own reads the action of its name
        // without the suffix.
        if (action == null && name.EndsWith(HoldSuffix))
        {
            action = ReInput.mapping.GetAction(name.Substring(0, name.Length - HoldSuffix.Length));
        }
        return action;
    }

    public override int InputTypeToRewiredActionIDOverride(int inputID)
    {
        InputAction action = InputTypeToRewiredActionToOverride(inputID);
        return action != null ? action.id : -1;
    }

    public override int RewiredActionToInputTypeToOverride(InputAction action, bool hold = false)
    {
        if (action == null)
        {
            return -1;
        }
        // With hold, the suffixed name is looked up, so one action can give two input types; a
        // name not in the list gives -1.
        int index = AllInputs.AllNames.IndexOf(hold ? action.name + HoldSuffix : action.name);
        return index >= 0 ? AllInputs.allValues[index] : -1;
    }

    public override int RewiredActionToInputTypeToOverride(int actionID, bool hold = false)
    {
        return RewiredActionToInputTypeToOverride(ReInput.mapping.GetAction(actionID), hold);
    }
}
