/// <summary>
/// Forwards a TriggerListener's trigger-enter and collision-enter events to configured game
/// actions, subscribing each event only when it has actions to run.
/// </summary>
public class ActionOnTriggerListener : MagicBehavior, IOnEnable, IOnDisable {
    public TriggerListener triggerListener;
    public GameAction[] toDoOnTrigger;
    public GameAction[] toDoOnCollision;
    public GameAction[] toDoOnCollisionSpecialHitAction;

    public void OnDisableBehavior () {
        // Each condition mirrors OnEnableBehavior so every subscription is removed exactly as it
        // was added.
        if (toDoOnTrigger.Length != 0)
            triggerListener.OnTriggerEnter -= DoTriggerActions;
        if (toDoOnCollision.Length != 0 || toDoOnCollisionSpecialHitAction.Length != 0)
            triggerListener.OnCollisionEnter -= DoCollisionActions;
    }

    public void OnEnableBehavior () {
        if (toDoOnTrigger.Length != 0)
            triggerListener.OnTriggerEnter += DoTriggerActions;
        if (toDoOnCollision.Length != 0 || toDoOnCollisionSpecialHitAction.Length != 0)
            triggerListener.OnCollisionEnter += DoCollisionActions;
    }

    private void DoCollisionActions (UnityEngine.Collision2D obj) {
        for (int i = 0; i < toDoOnCollision.Length; i++) {
            toDoOnCollision[i].Action(this);
        }
        // Each special entry is cast to OnHitAction and receives the collision's first contact
        // point alongside this component.
        for (int j = 0; j < toDoOnCollisionSpecialHitAction.Length; j++) {
            (toDoOnCollisionSpecialHitAction[j] as OnHitAction).Action(this, obj.GetContact(0));
        }
    }

    private void DoTriggerActions (UnityEngine.Collider2D obj) {
        for (int i = 0; i < toDoOnTrigger.Length; i++) {
            toDoOnTrigger[i].Action(this);
        }
    }

    protected override void LinkAllDependencies () {
        // Falls back to a TriggerListener found under the controller when none was assigned.
        if (triggerListener == null)
            triggerListener = controller.GetComponentInChildren<TriggerListener>();
    }
}
