/*
 * Sets an animation parameter through the base ApplyAnimParam. This happens only when the caller's
 * controller has a ControllerAnimation and passes a state condition. The only condition type is
 * ControllerState: IsCurrentState passes when any listed state is active, and IsNotInState passes
 * when none is. A controller without a StateMachine never passes.
 */
using System;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ConditionalSetAnimationParamAction : SetAnimationParamAction
{
    public enum ConditionType
    {
        /// <summary>
        /// The enum starts at 1, so a field left at 0 matches no case and RespectCondition returns
        /// false.
        /// </summary>
        ControllerState = 1
    }

    public enum ControllerStateCompType
    {
        IsCurrentState,
        IsNotInState
    }

    public ConditionType type;
    public string[] statesName;
    public ControllerStateCompType stateComparaisonType;

    public override void Action(MonoBehaviour actionCaller)
    {
        if(!(actionCaller is MagicBehavior))
            return;
        
        ControllerAnimation controllerAnimation = null;
        // Because of short-circuit evaluation, the condition is checked only after a
        // ControllerAnimation is found.
        if((actionCaller as MagicBehavior).controller.TryGetSpecificBehavior(out controllerAnimation)
            && RespectCondition((actionCaller as MagicBehavior).controller))
        {
            ApplyAnimParam(controllerAnimation);
        }
    }

    private bool RespectCondition(MagicCustomController controller)
    {
        StateMachine controlleurStateMachine;
        
        switch (type)
        {
            case ConditionType.ControllerState:
                controller.TryGetSpecificBehavior<StateMachine>(out controlleurStateMachine);
                if (controlleurStateMachine != null)
                {
                    switch (stateComparaisonType)
                    {
                        case ControllerStateCompType.IsCurrentState:
                            // For example, with statesName {"Jump","Fall"} and Fall active,
                            // IsCurrentState passes and IsNotInState fails. An empty array makes
                            // IsCurrentState fail and IsNotInState pass.
                            for(int i = 0; i < statesName.Length; i++)
                            {
                                if (controlleurStateMachine.IsStateActive(statesName[i]))
                                    return true;
                            }
                            // Reaching this break means no listed state was active, so control
                            // goes to return false.
                            break;
                        case ControllerStateCompType.IsNotInState:
                            for(int i = 0; i < statesName.Length; i++)
                            {
                                if (controlleurStateMachine.IsStateActive(statesName[i]))
                                    return false;
                            }
                            return true;
                    }
                }
                return false;
        }
        return false;
    }
}
