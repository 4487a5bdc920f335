/*
 * Filter that accepts or rejects generic events by whether their id is in a configured list.
 */
using System.Collections.Generic;

namespace Magic.Gameplay.GameRunEvents
{
    public class GenericGameRunEventFilterData : GameRunEventFilterData
    {
        public enum ECheckBehavior
        {
            ONE_OF,
            NONE_OF
        }

        [GenericGameRunEvent]
        public List<int> possiblesEvents = new List<int>();

        public ECheckBehavior checkBehavior;

        protected override System.Type EventType => typeof(GenericGameRunEvent);

        public override bool IsEventValid(GameRunEvent evt)
        {
            GenericGameRunEvent target = evt as GenericGameRunEvent;

            // With ids [3, 7], an event with id 7 passes ONE_OF and fails NONE_OF; an empty list
            // makes ONE_OF reject every event and NONE_OF accept every event.
            switch (checkBehavior)
            {
                case ECheckBehavior.ONE_OF:
                    return possiblesEvents.Contains(target.genericEvent);
                case ECheckBehavior.NONE_OF:
                    return !possiblesEvents.Contains(target.genericEvent);
            }

            return false;
        }
    }
}
