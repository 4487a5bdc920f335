/*
 * Builds a GenericGameRunEvent from the event value and the configured eventToSend id, ignoring
 * both MonoBehaviour arguments.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class GenericGameRunEventCreator : GameRunEventCreator
    {
        [GenericGameRunEvent]
        public int eventToSend = default;

        public override GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour actionCaller, MonoBehaviour giver)
        {
            return new GenericGameRunEvent(eventValue, eventToSend);
        }
    }
}
