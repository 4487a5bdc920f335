/*
 * Serializable record of an event name and two flags; the constructor clears the name and send
 * flag, and ToString prints all three values on separate lines.
 */
using System;
using UnityEngine;

namespace Magic.GPE.Link
{
    [Serializable]
    public class MagicEvent
    {
        public bool canSendEvent;
        public string eventName = "";
        public bool needDesactivated = true;

        public MagicEvent()
        {
            canSendEvent = false;
            eventName = "";
        }

        public override string ToString()
        {
            return "Magic Event : " + eventName + "\ncanSendEvent : " + canSendEvent.ToString() + "\nneedDesactivated :" + needDesactivated.ToString();
        }
    }
}
