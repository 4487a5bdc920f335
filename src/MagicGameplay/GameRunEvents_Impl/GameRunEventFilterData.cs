/*
 * Abstract filter base. CanApplyOnEvent tests whether an event's runtime type derives from the
 * subclass's EventType, and IsEventValid applies the subclass's own rules.
 */
using System;

namespace Magic.Gameplay.GameRunEvents
{
    public abstract class GameRunEventFilterData : GameData
    {
        [Serializable]
        public enum EFilterBehavior
        {
            AND,
            OR
        }

        public bool CanApplyOnEvent(GameRunEvent evt)
        {
            return EventType.IsAssignableFrom(evt.GetType());
        }

        public abstract bool IsEventValid(GameRunEvent evt);

        protected abstract Type EventType { get; }
    }
}
