/*
 * Sends a state transition to the linked controller and to each controller under it that has a
 * state machine; Link takes the controller from the spawned object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the linked controller and its child controllers to a state on a timeline signal.
/// </summary>
public class TimelineControllerStateSignal : MonoBehaviour, INeedLinkFromSpawner
{
    public MagicCustomController controller;
    /// <summary>
    /// Reused on every call to avoid allocating a new list.
    /// </summary>
    private List<MagicCustomController> additionnalControllers = new List<MagicCustomController>();
    
    public void Link(GameObject target)
    {
        controller = target.GetComponent<MagicCustomController>();
    }

    public void TransitionTo(string stateName)
    {
        additionnalControllers.Clear();
        // Unity's GetComponentsInChildren includes the controller itself but skips inactive
        // children by default.
        controller.GetComponentsInChildren<MagicCustomController>(additionnalControllers);

        for (int i = 0; i < additionnalControllers.Count; i++)
        {
            Magic.StateMachine.StateMachine controllerStateMachine = null;
            if (additionnalControllers[i].TryGetSpecificBehavior<Magic.StateMachine.StateMachine>(ref controllerStateMachine))
            {
                controllerStateMachine.TransitionTo(stateName);
            }
        }
    }
}
