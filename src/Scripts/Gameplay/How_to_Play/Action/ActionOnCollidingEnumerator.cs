/*
 * Runs configured game actions when a CollidingEnumerator raises its start-colliding,
 * start-collision or exit-colliding events, passing this component as the caller. Subscriptions
 * are made in OnEnable and removed in OnDisable, so actions fire only while the component is
 * enabled.
 */
using UnityEngine;

public class ActionOnCollidingEnumerator : MonoBehaviour {
    public CollidingEnumerator toListen;
    public GameAction[] startCollidingEventActions;
    public GameAction[] startCollisionEventEventActions;
    public GameAction[] exitCollidingEventActions;

    public void OnEnable () {
        // Without toListen nothing is subscribed; the same check in OnDisable keeps unsubscription
        // matched.
        if (toListen) {
            toListen.StartCollidingEvent += ToListen_StartCollidingEvent;
            toListen.StartCollisionEvent += ToListen_StartCollisionEvent;
            toListen.ExitCollidingEvent += ToListen_ExitCollidingEvent;
        }
    }

    public void OnDisable () {
        if (toListen) {
            toListen.StartCollidingEvent -= ToListen_StartCollidingEvent;
            toListen.StartCollisionEvent -= ToListen_StartCollisionEvent;
            toListen.ExitCollidingEvent -= ToListen_ExitCollidingEvent;
        }
    }

    /// <summary>
    /// Event arguments are ignored; entries run in array order and a null array means no actions.
    /// </summary>
    private void ToListen_StartCollidingEvent (GameObject arg1, Collider2D arg2) {
        if (startCollidingEventActions == null)
            return;

        for (int i = 0; i < startCollidingEventActions.Length; i++) {
            startCollidingEventActions[i].Action(this);
        }
    }

    /// <summary>
    /// The collision itself is not passed on to the actions.
    /// </summary>
    private void ToListen_StartCollisionEvent (Collision2D obj) {
        if (startCollisionEventEventActions == null)
            return;

        for (int i = 0; i < startCollisionEventEventActions.Length; i++) {
            startCollisionEventEventActions[i].Action(this);
        }
    }

    private void ToListen_ExitCollidingEvent (GameObject obj) {
        if (exitCollidingEventActions == null)
            return;

        for (int i = 0; i < exitCollidingEventActions.Length; i++) {
            exitCollidingEventActions[i].Action(this);
        }
    }
}
