/*
 * Game action that removes running instances of an FMOD event, either near the receiver's
 * controller or without a root.
 */
using UnityEngine;

public class StopSoundAction : GameAction
{
    [EventRefGuid]
    public string evtRefGuid;
    public bool stopOnReceiver = true;

    public override void Action(MonoBehaviour receiver)
    {
        if (!MagicAudio.singleton.canSendSoundAction)
            return;

        Transform root = null;
        if(stopOnReceiver && receiver)
        {
            MagicBehavior mb = receiver as MagicBehavior;
            // Uses the controller's transform for behaviors and the hierarchy root for other
            // components; root stays null when stopOnReceiver is off or there is no receiver.
            root = mb != null? mb.controller.Transform : receiver.transform.root;
        }
        MagicAudio.RemoveAudioEvtInstance(evtRefGuid, root);
    }
}
