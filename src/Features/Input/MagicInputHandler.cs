using Rewired;

// The game's input over Rewired: buttons read from the player's actions, values set on the data, inputs disabled by level
public class MagicInputHandler : GenericInputHandler
{
	readonly MagicInputData data = new MagicInputData();
	readonly MagicDisabledInputData disabledData = new MagicDisabledInputData();

	public override GenericInputData GenericData => data;

	protected override bool GetValueFromData(int type)
	{
		return data.values.TryGetValue(type, out float value) && value != 0f;
	}

	// A value set on the data (a forced input) counts as pressed; a hold type reads the button held, the others its press
	protected override bool GetValueDirect(int type)
	{
		if (GetValueFromData(type))
		{
			return true;
		}
		InputAction action = InputHandlerHelper.InputTypeToRewiredAction(type);
		if (action == null)
		{
			return false;
		}
		bool hold = InputHandlerHelper.RewiredActionToInputType(action, true) == type;
		return IsRewiredActionConditionRespected(action.id, null, hold ? InputBehaviorType.Hold : InputBehaviorType.Down);
	}

	protected override void UpdateInputs()
	{
		data.Horizontal = GetAxisInputValue(MagicInputName.Horizontal);
		data.Vertical = GetAxisInputValue(MagicInputName.Vertical);
	}

	public override void ResetAllInput()
	{
		data.values.Clear();
		data.Horizontal = data.Vertical = 0f;
	}

	public override void ResetAllDisabledInput()
	{
		disabledData.levels.Clear();
	}

	public override void SetDisabledInputValue(int type, DisabledType value)
	{
		disabledData.levels[type] = value;
	}

	// A read at a level passes an input disabled at that level, not above it (InputNeeded reads at low what it disables at low)
	public override bool GetDisabledInputValue(int type, DisabledType disabled)
	{
		return disabledData.levels.TryGetValue(type, out DisabledType level) && level > disabled;
	}

	public override void SetInputValue(int type, float value)
	{
		data.values[type] = value;
	}

	public override void SetInputValue(int type, bool value)
	{
		data.values[type] = value ? 1f : 0f;
	}

	public override float GetAxisInputValue(int inputData, DisabledType disabledType = DisabledType.none)
	{
		if (InputHandlerHelper.NoInput || GetDisabledInputValue(inputData, disabledType))
		{
			return 0f;
		}
		if (data.values.TryGetValue(inputData, out float value) && value != 0f)
		{
			return value;
		}
		InputAction action = InputHandlerHelper.InputTypeToRewiredAction(inputData);
		if (action == null || userControllablecontroller == null || userControllablecontroller.PlayerInput == null || userControllablecontroller.IsControlledByAI())
		{
			return 0f;
		}
		return userControllablecontroller.PlayerInput.GetAxisRaw(action.id);
	}
}
