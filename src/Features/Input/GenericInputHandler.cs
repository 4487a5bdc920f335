/*
 * Answers per-frame input queries for a controllable unit, choosing for each query between stored
 * data values and live device reads. GetInputValue first blocks everything when the global
 * no-input switch or the per-type disabled flag is set. It then sends forced, remote online and
 * AI-driven queries to stored data, and local human queries to direct reads. Update refreshes
 * inputs every frame offline, but online only for the local player. The Rewired test methods query
 * the linked UserControllable's Player for button and axis conditions. Links missing dependencies
 * by searching under the transform root.
 */
using UnityEngine;
using Rewired;

public abstract class GenericInputHandler : MagicBehavior
{
	#region Datas
	public UserControllable userControllablecontroller;
	public SwitchInputHandler switchInputs;
	#endregion
	#region Inputs
	public virtual GenericInputData GenericData => null;
	protected abstract bool GetValueFromData(int type);
	protected abstract bool GetValueDirect(int type);
	protected abstract void UpdateInputs();
	/// <summary>
	/// The order of checks matters: the global block and the disabled check come before every data
	/// source, so a disabled input reads false even for AI units or forced data reads.
	/// </summary>
	public virtual bool GetInputValue(int typeInt, DisabledType disabledType = DisabledType.none, bool forceGetFromData = false)
	{
		if (InputHandlerHelper.NoInput)
		{
			return false;
		}
		if (GetDisabledInputValue(typeInt, disabledType))
		{
			return false;
		}
		if (forceGetFromData)
		{
			return GetValueFromData(typeInt);
		}
		// When online, userControllablecontroller must already be assigned here, because it is
		// dereferenced before the null test below.
		if (GameState.isOnline && !userControllablecontroller.IsLocalPlayer())
		{
			return GetValueFromData(typeInt);
		}
		// Offline or for the local player, only AI-controlled units read stored data; a null
		// controller falls through to direct device reads.
		if (userControllablecontroller != null && userControllablecontroller.IsControlledByAI())
		{
			return GetValueFromData(typeInt);
		}
		else
		{
			return GetValueDirect(typeInt);
		}
	}
	/// <summary>
	/// When online with a null controller, or for a non-local player, no refresh happens, so stored
	/// data keeps whatever was last set on it.
	/// </summary>
	void Update()
	{
		if (GameState.isOnline)
		{
			if (userControllablecontroller != null && userControllablecontroller.IsLocalPlayer())
				UpdateInputs();
		}
		else
			UpdateInputs();
	}
	/// <summary>
	/// Converts the Rewired action to the game's int input type, passing hold to the conversion,
	/// then applies the same gating; forceGetFromData keeps its false default.
	/// </summary>
	public bool GetInputValue(InputAction rewiredInputAction, DisabledType disabledType = DisabledType.none, bool hold = false)
	{
		int type = InputHandlerHelper.RewiredActionToInputType(rewiredInputAction, hold);
		return GetInputValue(type, disabledType);
	}
	public abstract void ResetAllInput();
	public abstract void ResetAllDisabledInput();
	public abstract void SetDisabledInputValue(int type, DisabledType value);
	public abstract bool GetDisabledInputValue(int type, DisabledType disabled);
	public abstract void SetInputValue(int type, float value);
	public abstract void SetInputValue(int type, bool value);
	public abstract float GetAxisInputValue(int inputData, DisabledType disabledType = DisabledType.none);
	#endregion
	#region RewiredTests
	public virtual bool IsInputConditionRespected(
		InputAction action,
		AxisInputParameters axisParam = null,
		InputBehaviorType inputBehaviorType = InputBehaviorType.Down)
	{
		if (action == null)
		{
			return false;
		}

		return IsRewiredActionConditionRespected(action.id, axisParam, inputBehaviorType);
	}

	public virtual bool IsInputConditionRespected(
		int action,
		AxisInputParameters axisParam = null,
		InputBehaviorType inputBehaviorType = InputBehaviorType.Down)
	{
		InputAction rewiredAction = InputTypeToRewiredAction(action);
		if (rewiredAction == null)
		{
			return false;
		}

		return IsRewiredActionConditionRespected(rewiredAction.id, axisParam, inputBehaviorType);
	}

	/// <summary>
	/// Does a linear scan over every mapped Rewired action, converting each with hold false, and
	/// returns the first match or null when none maps to the type.
	/// </summary>
	public static InputAction InputTypeToRewiredAction(int type)
	{
		for (int i = 0; i < ReInput.mapping.Actions.Count; i++)
		{
			if (InputHandlerHelper.RewiredActionToInputType(ReInput.mapping.Actions[i]) == type)
			{
				return ReInput.mapping.Actions[i];
			}
		}
		return null;
	}
	public virtual bool IsRewiredActionConditionRespected(
		int rewiredAction,
		AxisInputParameters axisParam = null,
		InputBehaviorType inputBehaviorType = InputBehaviorType.Down)
	{
		if (userControllablecontroller == null || userControllablecontroller.PlayerInput == null)
		{
			return false;
		}
		
		bool response = false;

		// A non-local player in an online game always gets false, whatever the device state.
		if (!GameState.isOnline || userControllablecontroller.IsLocalPlayer())
        {
			if(axisParam != null)
            {
				float value = userControllablecontroller.PlayerInput.GetAxisRaw(rewiredAction);
				// Both magnitude and sign must match. For example, with neededValue -0.5, a raw
				// value of -0.7 gives true, while 0.7 and -0.3 both give false.
				response = Mathf.Abs(value) >= axisParam.neededValue && Mathf.Sign(value) == Mathf.Sign(axisParam.neededValue);
            }
            else
            {
                // inputBehaviorType is used only when no axisParam is given; any enum value not
                // listed here leaves the response false.
                switch (inputBehaviorType)
                {
                    case InputBehaviorType.Down: response = userControllablecontroller.PlayerInput.GetButtonDown(rewiredAction); break;
                    case InputBehaviorType.Hold: response = userControllablecontroller.PlayerInput.GetButton(rewiredAction); break;
                    case InputBehaviorType.Release: response = userControllablecontroller.PlayerInput.GetButtonUp(rewiredAction); break;
                    case InputBehaviorType.LongPress: response = userControllablecontroller.PlayerInput.GetButtonLongPress(rewiredAction); break;
                    case InputBehaviorType.ShortPress: response = userControllablecontroller.PlayerInput.GetButtonShortPressUp(rewiredAction); break;
                }
            }
        }
		
		return response;
	}
	#endregion
	#region InterfaceFunctions
	/// <summary>
	/// Fills only unassigned references, keeping values set in the inspector, and takes the first
	/// match found under the hierarchy root.
	/// </summary>
	protected override void LinkAllDependencies()
    {
        if (userControllablecontroller == null)
        {
            userControllablecontroller = transform.root.GetComponentInChildren<UserControllable>();
        }
        if(switchInputs == null)
        {
            switchInputs = transform.root.GetComponentInChildren<SwitchInputHandler>();
        }
    }
    #endregion
}
