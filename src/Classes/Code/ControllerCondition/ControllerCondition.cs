/*
 * Defines pluggable checks against a controller and a serializable group that combines them. Each
 * condition looks up one behavior on the controller, either a GroundCheck or a StateMachine, and
 * returns false when that behavior is missing, whatever its own flag says.
 * ControllerConditionGroup walks its list in order and stops at the first result that settles the
 * chosen test type.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

public abstract class ControllerCondition : GameData
{
	public abstract bool IsConditionValid(MagicCustomController controller);
}

public class IsJumpingControllerCondition : ControllerCondition
{
	public bool trueIfInTheAir;
	public override bool IsConditionValid(MagicCustomController controller)
	{
		if(controller.TryGetSpecificBehavior(out GroundCheck ground))
		{
			if(trueIfInTheAir)
				return !ground.IsGrounded;
			else 
				return ground.IsGrounded;
		}
		return false;
	}
}

public class IsStateActiveControllerCondition : ControllerCondition
{
	public bool mustBeInThisState = true;
	[StateName]
	public string stateName;

	public override bool IsConditionValid(MagicCustomController controller)
	{
		if(controller.TryGetSpecificBehavior(out StateMachine stateMachine))
		{
			bool result = stateMachine.IsStateActive(stateName);
			if(mustBeInThisState)
				return result;
			else
				return !result;
		}
		return false;
	}
}

[Serializable]
public class ControllerConditionGroup
{
    public List<ControllerCondition> conditions;
    public ConditionTestType conditionType;
    public enum ConditionTestType { AllOfThem, AtLeastOne, NoneOfThem }

    public bool CheckAll(MagicCustomController controller)
    {
        // An empty list passes for every test type, including AtLeastOne.
        if (conditions.Count == 0) return true;

        for (int i = 0; i < conditions.Count; i++)
        {
            if (conditions[i].IsConditionValid(controller))
            {
                if (conditionType == ConditionTestType.AtLeastOne) return true;
                else if (conditionType == ConditionTestType.NoneOfThem) return false;
            }
            else if (conditionType == ConditionTestType.AllOfThem)
            {
                return false;
            }
        }

        // Reached only when no condition settled the result early: AtLeastOne over [false, false]
        // ends here and returns false, while NoneOfThem over the same list returns true.
        switch (conditionType)
        {
            case ConditionTestType.AllOfThem:
                return true;
            case ConditionTestType.AtLeastOne:
                return false;
            case ConditionTestType.NoneOfThem:
                return true;
            default:
                break;
        }

        return false;
    }
}
