/*
 * Base for events sent through GameRunManager, carrying an int value; listeners match on the exact
 * subclass.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public abstract class GameRunEvent
    {
        public int value;

        public GameRunEvent(int value)
        {
            this.value = value;
        }
    }
}
