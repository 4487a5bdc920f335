/*
 * Tracks one challenge during a game run by counting the listened events it receives. It
 * subscribes to the game run events when the run starts and unsubscribes when it ends. Each
 * accepted event adds its value to the running total and bumps the counter for its slot. When the
 * run ends, the pass/fail rule in IsFailed decides whether the total is reset to zero or replaced
 * by points from the configured behavior. The per-event counters in nbReceived line up by index
 * with Data.listenedEvents.
 */
using System.Collections.Generic;
using I2.Loc;
using Magic.Gameplay.GameRunEvents;
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    [System.Serializable]
    public class EventBasedEndOfGameRunChallenge : EndOfGameRunChallenge
    {
        /// <summary>
        /// One counter per entry of Data.listenedEvents at the same index; IsFailed and
        /// EventReceivedWithValue rely on both lists having equal length.
        /// </summary>
        [SerializeField] protected List<int> nbReceived = new List<int>();
        
        protected EventBasedEndOfGameRunChallengeData Data => base.Data as EventBasedEndOfGameRunChallengeData;

        public EventBasedEndOfGameRunChallenge(EndOfGameRunChallengeData data) : base(data)
        {
            // Seeds a zero counter for every listened event so that index i in nbReceived always
            // matches listenedEvents[i].
            for (int i = 0; i < Data.listenedEvents.Count; i++)
            {
                nbReceived.Add(0);
            }
        }

        public override EndOfGameRunChallenge Copy()
        {
            // The constructor rebuilds zeroed counters, so the initializer then overwrites them
            // with a copy of the current counts and total. The copy keeps progress without sharing
            // the list.
            return new EventBasedEndOfGameRunChallenge(Data)
            {
                totalValue = totalValue,
                nbReceived = new List<int>(nbReceived),
            };
        }

        public override void RunStart()
        {
            base.RunStart();
            RegisterOnWantedEvents(true);
        }

        public override void RunEnd()
        {
            base.RunEnd();
            RegisterOnWantedEvents(false);
            // Runs after unsubscribing, so no late event can change the counts once the points are
            // set.
            AttributePoints();
        }

        public virtual void RegisterOnWantedEvents(bool register)
        {
            GameRunManager.singleton.RegisterOnGameRunEvents(Data.listenedEvents, OnWantedEventReceived, register);
        }

        protected void OnWantedEventReceived(GameRunEvent evt)
        {
            if (IsValid(evt))
            {
                // Captured before counting so that the change from failed to passing can be
                // detected once for this event.
                bool failedBefore = IsFailed();
                
                // The event's runtime type name is the key compared against each
                // listenedEvents[i].eventName.
                EventReceivedWithValue(evt.GetType().ToString(), evt.value);

                // Challenge is completed 
                if (failedBefore && !IsFailed())
                {
                    GenericUIObjectsList.Instance.OnEventBasedEndOfGameRunChallengeCompleted(this);
                }
            }
        }
        
        /// <summary>
        /// The first listened entry that reports itself concerned decides alone, even if a later
        /// entry would also match. An event no entry is concerned with is rejected.
        /// </summary>
        protected bool IsValid(GameRunEvent evt)
        {
            foreach (var listenedEvent in Data.listenedEvents)
            {
                if (listenedEvent.IsConcerned(evt))
                {
                    return listenedEvent.IsValid(evt, Data);
                }
            }

            return false;
        }

        protected void EventReceivedWithValue(string eventName, int value)
        {
            totalValue += value;
            // Every entry whose name matches is incremented, so duplicate names in the data each
            // get counted. The value is added to totalValue only once.
            for (int i = 0; i < Data.listenedEvents.Count; i++)
            {
                if (eventName == Data.listenedEvents[i].eventName)
                {
                    nbReceived[i]++;
                }
            }
        }
        
        /// <summary>
        /// Check if:
        /// All event where shouldReceiveEvent == false have nbReceived < 1
        /// And all the event where shouldReceiveEvent == true have sumOf(nbReceived) >= data.neededEvtCountToSuccess
        /// </summary>
        public bool IsFailed()
        {
            // Example: neededEvtCountToSuccess is 2 and the required entries have counts 1 and 1.
            // The sum is 2, so the challenge passes. If any forbidden entry has a count above 0,
            // it fails at once. With no required entries, the sum stays 0 and any positive
            // threshold fails.
            int sum = 0;
            for (int i = 0; i < Data.listenedEvents.Count; i++)
            {
                if (Data.listenedEvents[i].shouldReceiveEvent == false)
                {
                    if (nbReceived[i] > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    sum += nbReceived[i];
                }
            }

            return sum < Data.neededEvtCountToSuccess;
        }

        protected void AttributePoints()
        {
            if (IsFailed())
            {
                // A failed challenge gives no points, whatever value the events added during the
                // run.
                totalValue = 0;
            }
            else
            {
                switch (Data.pointsBehavior)
                {
                    case EventBasedEndOfGameRunChallengeData.EPointsBehavior.FLAT:
                        // On success, the running total of event values is discarded and replaced
                        // by the behavior's result.
                        totalValue = Data.flatPointsValue;
                        break;
                    case EventBasedEndOfGameRunChallengeData.EPointsBehavior.CURVE_NB_RECEIVED:
                        // The curve is sampled at the total event count, and the cast truncates
                        // the result.
                        totalValue = (int)Data.pointsCurve.Evaluate(GetTotalEventReceived());
                        break;
                    case EventBasedEndOfGameRunChallengeData.EPointsBehavior.MULT_NB_RECEIVED:
                        // Example: a factor of 2 with 3 events received gives 6. A factor of 1.5
                        // with 3 events gives 4.5, which truncates to 4.
                        totalValue = (int)(Data.multPointsFactor * GetTotalEventReceived());
                        break;
                }
            }
        }

        public int GetTotalEventReceived()
        {
            // Sums every slot, forbidden ones included. On the success path those are all zero.
            int res = 0;
            for (int i = 0; i < nbReceived.Count; i++)
            {
                res += nbReceived[i];
            }
            return res;
        }

        public override string GetChallengeTitleTranslated()
        {
            // The translated term gets the total event count as its {0} placeholder.
            return Data.challengeLocName != ""
                ? string.Format(LocalizationManager.GetTermTranslation(Data.challengeLocName), GetTotalEventReceived())
                : "<Challenge Title Term Not Specified>";
        }

    }
}
