/*
 * Runs on entering and leaving an animator state. At each callback it searches everything under
 * the animator's root transform for a ControllerAnimation and applies the state's list of
 * parameter changes to it.
 */
using MagicGameplay;
using System.Collections.Generic;
using UnityEngine;

public class ChangeAnimParameters : StateMachineBehaviour
{
    public List<ControllerAnimation.ControllerAnimationParameterChange> ChangeOnEnter;
    public List<ControllerAnimation.ControllerAnimationParameterChange> ChangeOnExit;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var controllerAnim = animator.transform.root.GetComponentInChildren<ControllerAnimation>();
        // With no ControllerAnimation found, neither list is applied, so the state changes
        // nothing.
        if (controllerAnim)
        {
            foreach (var change in ChangeOnEnter)
            {
                change.ChangeParameter(controllerAnim);
            }
        }
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var controllerAnim = animator.transform.root.GetComponentInChildren<ControllerAnimation>();
        if (controllerAnim)
        {
            // Changes apply in list order, so a later entry touching the same parameter wins.
            foreach (var change in ChangeOnExit)
            {
                change.ChangeParameter(controllerAnim);
            }
        }
    }
}
