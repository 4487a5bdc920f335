/*
 * Sets one animator parameter named paramName, of type float, int, bool or trigger, on the caller.
 * The value is applied through the controller's ControllerAnimation behaviour or directly on an
 * Animator component of the caller, optionally after delay seconds. Both ApplyAnimParam overloads
 * hash the name and switch on parameterType.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[CreateAssetMenu(fileName = "SetAnimationParamAction", menuName = "Magic/GameActions/Visual/SetAnimationParamAction", order = 0)]
public class SetAnimationParamAction : GameAction
{
	public enum ParamType
	{
		Float,
		Int,
		Bool,
		Trigger
	}

	public enum TargetType
	{
		ControllerAnimation,
		Animator
	}
	
	public ParamType parameterType;
	public string paramName;
	public float floatParam;
	public int intParam;
	public bool boolParam;
	public bool SetAndReset;
	public float delay;

	public TargetType targetType = TargetType.ControllerAnimation;
	
	public override void Action(MonoBehaviour actionCaller)
	{
		// The ControllerAnimation route is taken only for a MagicBehavior caller with that target
		// type. If its controller lacks the behaviour, nothing is set and there is no fallback to
		// an Animator.
		if (actionCaller is MagicBehavior && targetType == TargetType.ControllerAnimation)
		{
			ControllerAnimation anim = null;
			if ((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out anim))
			{
				// Only an exact zero delay applies at once; any other value defers the call
				// through RunAfter.
				if (delay == 0f)
				{
					ApplyAnimParam(anim);
				}
				else
				{
					// The lambda captures the component found now, so the later call targets that
					// same animation behaviour.
					MagicUtility.RunAfter(() => { ApplyAnimParam(anim); }, delay);
				}
			}
		}
		else
		{
			// Used for non-MagicBehavior callers or the Animator target. The Animator must sit on
			// the caller's own GameObject; if none is found, nothing happens.
			Animator animator = actionCaller.GetComponent<Animator>();

			if (animator)
			{
				if (delay == 0f)
				{
					ApplyAnimParam(animator);
				}
				else
				{
					MagicUtility.RunAfter(() => { ApplyAnimParam(animator); }, delay);
				}
			}

		}

		
	}

	protected void ApplyAnimParam(ControllerAnimation anim)
	{
		// The name is hashed on every apply, so changes to paramName take effect on the next call.
		int paramHash = Animator.StringToHash(paramName);

		switch (parameterType)
		{
			case ParamType.Float:
				anim.SetFloat(paramHash, floatParam);
				break;
			case ParamType.Int:
				anim.SetInt(paramHash, intParam);
				break;
			case ParamType.Bool:
				anim.SetBool(paramHash, boolParam);
				break;
			case ParamType.Trigger:
				if (!SetAndReset)
				{
					anim.SetTrigger(paramHash);
				}
				else
				{
					// SetAndReset only matters on the ControllerAnimation route; the Animator
					// route below always uses a plain trigger.
					anim.SetTriggerAndReset(paramHash);
				}
				break;
		}
	}
	
	protected void ApplyAnimParam(Animator animator)
	{
		int paramHash = Animator.StringToHash(paramName);

		switch (parameterType)
		{
			case ParamType.Float:
				animator.SetFloat(paramHash, floatParam);
				break;
			case ParamType.Int:
				animator.SetInteger(paramHash, intParam);
				break;
			case ParamType.Bool:
				animator.SetBool(paramHash, boolParam);
				break;
			case ParamType.Trigger:
				animator.SetTrigger(paramHash);
				break;
		}
	}
}
