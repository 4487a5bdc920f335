/*
 * Connects an InputNeeded listener to animation and game actions. Enabling subscribes Activate,
 * Near and Leave to its press, player-near and player-leave callbacks, and disabling removes them
 * again. Activate fires the animator trigger and runs the activation actions with the pressing
 * player. Near sets the near bool and runs the near actions, while Leave only clears that bool.
 * The methods are virtual so that subclasses can extend any of these steps.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;

using UnityEngine;
using UnityEngine.Events;

public class InputListenerTrigger : MagicBehavior {

    public InputNeeded inputListerner;
    public Animator animator;
    public InputListenerTriggerData data;

    public virtual void OnEnable() {
        if (inputListerner) {
            inputListerner.toRunOnPress += Activate;
            inputListerner.toRunOnPlayerNear += Near;
            inputListerner.toRunOnPlayerLeave += Leave;
        }
    }

    public virtual void OnDisable() {
        if (inputListerner) {
            inputListerner.toRunOnPress -= Activate;
            inputListerner.toRunOnPlayerNear -= Near;
            inputListerner.toRunOnPlayerLeave -= Leave;
        }
    }

    /// <summary>
    /// Each action receives this component and the player who pressed, in list order.
    /// </summary>
    protected virtual void Activate(UserControllableSimple obj) {
        if (animator) {
            animator.SetTrigger(data.onActivateAnimTrigger);
        }
        for (int i = 0; i < data.actionOnActivate.Count; i++) {
            data.actionOnActivate[i].Action(this, obj);
        }
    }

    protected virtual void Near(UserControllableSimple obj) {
        if (animator) {
            animator.SetBool(data.isNearAnimParam, true);
        }
        if (data) {
            for (int i = 0; i < data.actionOnNear.Count; i++) {
                data.actionOnNear[i].Action(this, obj);
            }
        }
    }

    /// <summary>
    /// Leaving runs no actions; it only resets the animator bool set by Near.
    /// </summary>
    protected virtual void Leave(UserControllableSimple obj) {
        if (animator) {
            animator.SetBool(data.isNearAnimParam, false);
        }
    }

    protected override void LinkAllDependencies() {
        if(inputListerner == null) {
            inputListerner = controller.transform.GetComponentInChildren<InputNeeded>();
        }
        if (animator == null) {
            animator = controller.transform.GetComponentInChildren<Animator>();
        }
    }
}

public class InputListenerTriggerData : GameData {
    public List<GameAction> actionOnActivate = new List<GameAction>();
    public List<GameAction> actionOnNear = new List<GameAction>();
    /// <summary>
    /// These defaults have to match the parameter names in the linked Animator for the trigger and
    /// the bool to take effect.
    /// </summary>
    public string onActivateAnimTrigger = "Activate", isNearAnimParam = "Near";
}
