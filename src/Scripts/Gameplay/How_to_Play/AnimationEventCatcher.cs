/*
 * Relays animation events to another GameObject through SendMessage, using the event's string
 * parameter as the method name and passing its int, float or object parameter depending on which
 * catcher method the event calls.
 */
using Magic.Helpers;
using UnityEngine;

public class AnimationEventCatcher : MonoBehaviour
{
    public GameObject ObjectToSendMessages;

    public void CatchEvent(AnimationEvent myevent)
    {
        if (CanSendEvent()) ObjectToSendMessages.SendMessage(myevent.stringParameter);
    }

    public void CatchEvent_Int(AnimationEvent myevent)
    {
        if (CanSendEvent()) ObjectToSendMessages.SendMessage(myevent.stringParameter, myevent.intParameter);
    }

    public void CatchEvent_Float(AnimationEvent myevent)
    {
        if (CanSendEvent()) ObjectToSendMessages.SendMessage(myevent.stringParameter, myevent.floatParameter);
    }

    public void CatchEvent_ObjectRef(AnimationEvent myevent)
    {
        if (CanSendEvent()) ObjectToSendMessages.SendMessage(myevent.stringParameter, myevent.objectReferenceParameter);
    }

    /// <summary>
    /// Logs an error naming this object and blocks the send when no target is set.
    /// </summary>
    private bool CanSendEvent()
    {
        if (ObjectToSendMessages == null) 
        {
            MagicDebug.DebugLogError("Can't send event to null object ! " + name, this);
            return false;
        }
        return true;
    }
}
