/// <summary>
/// Runs its press actions on the controllable that pressed and hides a map icon each time the
/// linked InputListener fires toRunOnPress, subscribing through the behavior enable and disable
/// callbacks.
/// </summary>
public class ActionOnInputListener : MagicBehavior, IOnEnable, IOnDisable {
    public InputListener inputListener;
    public GameAction[] toDoOnPress;
    public Magic.RoomEditor.MapIconOwner iconToDisableOnInput;

    public void OnDisableBehavior () {
        // Subscribes only when there is something to do; OnEnableBehavior uses the same test so
        // the pair stays balanced.
        if (toDoOnPress.Length != 0 || iconToDisableOnInput)
            inputListener.toRunOnPress -= DoTriggerActions;
    }

    public void OnEnableBehavior () {
        if (toDoOnPress.Length != 0 || iconToDisableOnInput)
            inputListener.toRunOnPress += DoTriggerActions;
    }

    private void DoTriggerActions (UserControllableSimple obj) {
        for (int i = 0; i < toDoOnPress.Length; i++) {
            toDoOnPress[i].Action(obj);
        }
        if (iconToDisableOnInput) iconToDisableOnInput.Hide();
    }

    protected override void LinkAllDependencies () {
        // Falls back to an InputListener found under the controller when none was assigned.
        if (inputListener == null)
            inputListener = controller.GetComponentInChildren<InputListener>();
    }
}
