/*
 * Records which generic event ids have been received during play, so other code can query them and
 * consume them. Subclasses restore the set from saved data.
 */
using System.Collections.Generic;

namespace Magic.Gameplay.GameRunEvents
{
    public abstract class GameRunEventListenerMaster : SingletonNoEdit<GameRunEventListenerMaster>
    {
        /// <summary>
        /// A set, so repeated events with the same id count once until they are consumed.
        /// </summary>
        protected HashSet<int> genericEventReceived = new HashSet<int>();

        public abstract void ApplySavedData();

        public IReadOnlyCollection<int> GenericEventsReceived => genericEventReceived;

        public bool HasReceivedGenericEvent(int genericEvent)
        {
            return genericEventReceived.Contains(genericEvent);
        }

        public void ConsumeGenericEvent(int genericEvent)
        {
            genericEventReceived.Remove(genericEvent);
        }

        // Start is called before the first frame update
        void Start()
        {
            // Registering in Start and removing in OnDestroy keeps the manager from calling into a
            // destroyed object; without a manager both calls do nothing.
            GameRunManager.singleton?.RegisterOnGameRunEvent<GenericGameRunEvent>(OnGenericGameRunEvent, true);
        }

        private void OnDestroy()
        {
            GameRunManager.singleton?.RegisterOnGameRunEvent<GenericGameRunEvent>(OnGenericGameRunEvent, false);
        }

        private void OnGenericGameRunEvent(GameRunEvent evt)
        {
            // The cast holds because the manager routes only exact GenericGameRunEvent instances
            // to this listener.
            genericEventReceived.Add((evt as GenericGameRunEvent).genericEvent);
        }
    }
}
