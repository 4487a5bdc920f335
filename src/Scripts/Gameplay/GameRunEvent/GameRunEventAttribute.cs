/*
 * Marker attribute with no data, placed on event-name string fields such as
 * GameRunEventToListen.eventName.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class GameRunEventAttribute : PropertyAttribute
    {
        public GameRunEventAttribute() { }
    }
}
