/*
 * Event-counting quest: while enabled, the contract listens to game-run state changes and to the
 * game-run events listed in its data. Each incoming event that passes the data's validation
 * advances the counter. The contract is fulfilled once the counter reaches LimitNumber. The data
 * chooses whether each event adds 1 or its own value, and whether the end of a run clears
 * progress.
 */
using Magic.Gameplay.GameRunEvents;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.Quests
{
    [Serializable]
    public class EventBasedGenericQuestContract : GenericQuestContract
    {
        public EventBasedGenericQuestContractData Data => base.Data as EventBasedGenericQuestContractData;
        /// <summary>
        /// Fulfilled when the counter has reached the limit: with LimitNumber 5, a value of 5 or
        /// more passes.
        /// </summary>
        public override bool IsFullfilled => Data && !(CurrentQuestValue < Data.LimitNumber);
        public EventBasedGenericQuestContract(GenericQuestContractData data) : base(data)
        {
        }

        public override GenericQuestContract Copy()
        {
            // The copy keeps the current progress as well as the data.
            return new EventBasedGenericQuestContract(Data) { currentQuestValue = CurrentQuestValue };
        }

        public override void OnEnable()
        {
            base.OnEnable();
            RegisterOnWantedEvents(true);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // Calling with false removes both subscriptions; when Data is null, only the state
            // subscription is touched.
            RegisterOnWantedEvents(false);
        }

        private void RegisterOnWantedEvents(bool register)
        {
            SingletonNoEdit<GameRunManager>.singleton.RegisterOnGameRunState(OnGameRunStateChanged, register);
            if (Data)
            {
                SingletonNoEdit<GameRunManager>.singleton.RegisterOnGameRunEvents(Data.EventsToListen, OnWantedEventReceived, register);
            }
            else
            {
                Helpers.MagicDebug.DebugLogError("Could not register on EventBasedQuestContract because Data is null !" + UnityEngine.StackTraceUtility.ExtractStackTrace());
            }
        }

        private void OnGameRunStateChanged(GameRunManager.EGameRunState oldState, GameRunManager.EGameRunState newState)
        {
            // Only a run ending in FAILED or SUCCEED can reset progress, and only when
            // ResetOnNewRun is set.
            if (newState == GameRunManager.EGameRunState.FAILED || newState == GameRunManager.EGameRunState.SUCCEED)
            {
                if (Data.ResetOnNewRun)
                {
                    currentQuestValue = 0;
                }
            }
        }

        private void OnWantedEventReceived(GameRunEvent evt)
        {
            if (Data.IsEventValid(evt))
            {
                // With CountNbEvent each event adds 1; otherwise an event whose value is 3 adds 3.
                IncreaseQuestValue(Data.CountNbEvent ? 1 : evt.value);
            }
        }
    }

    public class EventBasedGenericQuestContractData : GenericQuestContractData
    {
        [SerializeField]
        private bool countNbEvents = true;

        [SerializeField]
        private List<GameRunEventToListen> listenedEvents = new List<GameRunEventToListen>();

        [SerializeField]
        private bool resetOnNewRun = false;
        public List<GameRunEventToListen> EventsToListen => listenedEvents;
        public bool CountNbEvent => countNbEvents;
        public bool ResetOnNewRun => resetOnNewRun;
        public override GenericQuestContract CreateInstance()
        {
            return new EventBasedGenericQuestContract(this);
        }

        public bool IsEventValid(GameRunEvent evt)
        {
            // Only the first listened entry that is concerned by evt decides; later entries are
            // never consulted. If no entry is concerned, the event is rejected.
            foreach (var listenedEvent in listenedEvents)
            {
                if (listenedEvent.IsConcerned(evt))
                {
                    return listenedEvent.IsValid(evt, this);
                }
            }
            return false;
        }
    }
}
