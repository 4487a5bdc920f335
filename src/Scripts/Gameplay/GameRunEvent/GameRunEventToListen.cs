/*
 * Serializable description of one event a listener waits for: the event type given by name, plus
 * filters combined by AND or OR.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    [Serializable]
    public class GameRunEventToListen
    {
        [GameRunEvent]
        public string eventName;

        public bool shouldReceiveEvent = true;

        public GameRunEventFilterData.EFilterBehavior filterBehavior = GameRunEventFilterData.EFilterBehavior.OR;
        public List<GameRunEventFilterData> eventFilters = new List<GameRunEventFilterData>();

        /// <summary>
        /// Resolved lazily from eventName and cached; it stays null, and is resolved again on each
        /// call, when the name can't be resolved.
        /// </summary>
        private System.Type EventToListen { get; set; }

        public bool IsConcerned(GameRunEvent evt)
        {
            if(EventToListen == null)
            {
                InitEventToListen();
            }
            // Exact type match, so events of a derived type are not concerned.
            return evt.GetType() == EventToListen;
        }

        /// <summary>
        /// debugObj only names the asset in errors about null filters.
        /// </summary>
        public bool IsValid(GameRunEvent evt, UnityEngine.Object debugObj = null)
        {
            return evt.ValidateFilters(eventFilters, filterBehavior, debugObj);
        }

        private void InitEventToListen()
        {
            EventToListen = GameRunManager.singleton.GetEventTypeFromString(eventName);
        }
    }
}
