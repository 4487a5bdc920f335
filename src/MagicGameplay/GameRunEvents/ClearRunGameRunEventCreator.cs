/*
 * Builds a ClearRunGameRunEvent from the event value alone and ignores both MonoBehaviour
 * arguments.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class ClearRunGameRunEventCreator : GameRunEventCreator
    {
        public override GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour actionCaller, MonoBehaviour giver)
        {
            return new ClearRunGameRunEvent(eventValue);
        }
    }
}
