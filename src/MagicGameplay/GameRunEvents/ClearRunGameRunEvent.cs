/*
 * Event that carries only the integer value given to the base GameRunEvent.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class ClearRunGameRunEvent : GameRunEvent
    {
        public ClearRunGameRunEvent(int value) : base(value)
        {
        }
    }
}
