/*
 * Runs the lifecycle of one game run and routes gameplay events to subscribers. Events are
 * dispatched through a map from exact event type to a multicast delegate; event types are resolved
 * from fully qualified names by scanning loaded assemblies, and successful lookups are cached. A
 * state machine notifies listeners and runs the configured action lists on entering a state. The
 * run timer advances each frame only while play is active and fires scheduled time actions.
 * StartRun builds fresh challenge instances from the data asset and StopRun ends them, while save
 * and load restore the timer and the saved challenges.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using Magic.UI;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRun.Challenges;

namespace Magic.Gameplay.GameRunEvents
{
    public abstract class GameRunManager : SingletonNoEdit<GameRunManager>, ISaved
    {
        public enum EGameRunState
        {
            INACTIVE,
            RUNNING,
            PAUSED,
            FAILED,
            SUCCEED
        }

        /// <summary>
        /// Callback scheduled against CurrentRunTimer; it receives the timer value when it fires
        /// and is then removed from the schedule.
        /// </summary>
        public class TimeAction
        {
            public enum EBehavior
            {
                GLOBAL_TIME,
                AFTER_TIME_FROM_NOW
            }

            public float launchAt;
            public System.Action<float> toExecute;

            /// <summary>
            /// GLOBAL_TIME keeps actionTime as an absolute timer value, while AFTER_TIME_FROM_NOW
            /// offsets it from currentTime: at timer 12.5 with actionTime 3, the action fires once
            /// the timer reaches 15.5.
            /// </summary>
            public TimeAction(EBehavior behavior, float actionTime, float currentTime, System.Action<float> action)
            {
                switch (behavior)
                {
                    case EBehavior.GLOBAL_TIME:
                        launchAt = actionTime;
                        break;
                    case EBehavior.AFTER_TIME_FROM_NOW:
                        launchAt = currentTime + actionTime;
                        break;
                }

                toExecute = action;
            }
        }

        public delegate void OnGameRunEventDelegate(GameRunEvent evt);
        public delegate void OnGameRunStateDelegate(EGameRunState oldRunState, EGameRunState newRunState);

        /// <summary>
        /// Must be assigned before any state change or run start, because ChangeRunState and
        /// InitEndOfRunChallengeList read it directly.
        /// </summary>
        public GameRunManagerData endOfRunData;

        public bool CanExecuteActions { get; set; } = true;

        /// <summary>
        /// Live challenge instances of the current run, rebuilt by StartRun or restored from save.
        /// </summary>
        protected List<EndOfGameRunChallenge> endOfRunChallenges = new List<EndOfGameRunChallenge>();

        /// <summary>
        /// Keyed by exact runtime event type, so a subscriber to a base type receives no derived
        /// events.
        /// </summary>
        protected Dictionary<System.Type, OnGameRunEventDelegate> eventListeners = new Dictionary<System.Type, OnGameRunEventDelegate>();
        protected List<TimeAction> onTimeActions = new List<TimeAction>();

        protected OnGameRunStateDelegate runStateListeners;

        /// <summary>
        /// State before the latest change; OnPause resumes to it.
        /// </summary>
        protected EGameRunState lastState;

        /// <summary>
        /// Cache of successful name-to-type lookups; failed lookups are not stored.
        /// </summary>
        protected Dictionary<string, System.Type> stringToTypesEvents = new Dictionary<string, System.Type>();

        protected abstract List<EndOfGameRunChallenge> GetSavedChallenges();
        public List<EndOfGameRunChallenge> EndOfRunChallenges => endOfRunChallenges;

        public EGameRunState CurrentState { get; protected set; }
        public float CurrentRunTimer { get; private set; }
        public bool HasSucceedRun { get; set; }
        public bool HasSucceedPartialRun { get; set; }


        public System.Action OnRunStart;
        public System.Action OnRunEnd;
        public System.Action OnPlayerSpawnedAndPlayable;

        protected virtual void Start()
        {
            CheckCurrentSavedChallenges();
        }

        /// <summary>
        /// The returned handle is what UnregisterTimeAction needs to cancel the action before it
        /// fires. StartRun, StopRun and ReinitToInactive clear every schedule.
        /// </summary>
        public TimeAction RegisterTimeAction(System.Action<float> action, float actionTime, TimeAction.EBehavior timeBehavior)
        {
            TimeAction newTimeAction = new TimeAction(timeBehavior, actionTime, CurrentRunTimer, action);
            onTimeActions.Add(newTimeAction);
            return newTimeAction;
        }

        public void UnregisterTimeAction(TimeAction timeAction)
        {
            onTimeActions.Remove(timeAction);
        }

        /// <summary>
        /// Pausing after the run has ended is ignored. Pausing twice does no harm, since
        /// ChangeRunState ignores an unchanged state, so lastState keeps the pre-pause state (e.g.
        /// RUNNING) and unpausing returns to it.
        /// </summary>
        public void OnPause(bool pause)
        {
            if (pause)
            {
                if (CurrentState != EGameRunState.FAILED && CurrentState != EGameRunState.SUCCEED)
                {
                    ChangeRunState(EGameRunState.PAUSED);
                }
            }
            else if (CurrentState == EGameRunState.PAUSED)
            {
                ChangeRunState(lastState);
            }
        }

        public void RegisterOnGameRunState(OnGameRunStateDelegate method, bool register)
        {
            MagicDelegate.RegisterDelegate(ref runStateListeners, method, register);
        }

        public void RegisterOnGameRunEvents<T>(List<T> eventsToListen, OnGameRunEventDelegate method, bool register) where T : GameRunEventToListen
        {
            foreach (var evt in eventsToListen)
            {
                RegisterOnGameRunEvent(evt.eventName, method, register);
            }
        }

        public void RegisterOnGameRunEvents(List<string> eventStrings, OnGameRunEventDelegate method, bool register)
        {
            foreach (var evt in eventStrings)
            {
                RegisterOnGameRunEvent(evt, method, register);
            }
        }

        /// <summary>
        /// Names that can't be resolved are logged by GetEventTypeFromString and skipped here.
        /// </summary>
        public void RegisterOnGameRunEvent(string eventString, OnGameRunEventDelegate method, bool register)
        {
            var type = GetEventTypeFromString(eventString);
            if (type != null)
            {
                RegisterOnGameRunEvent(type, method, register);
            }
        }

        /// <summary>
        /// Adds or removes method on that type's delegate chain, creating an empty entry on first
        /// use; types not derived from GameRunEvent are rejected with an error.
        /// </summary>
        public void RegisterOnGameRunEvent(System.Type eventType, OnGameRunEventDelegate method, bool register)
        {
            if (!typeof(GameRunEvent).IsAssignableFrom(eventType))
            {
                MagicDebug.DebugLogError($"{eventType} is not a subtybe of GameRunEvent type. Can't register.");
                return;
            }

            OnGameRunEventDelegate eventListener = null;
            if (!eventListeners.TryGetValue(eventType, out eventListener))
            {
                eventListeners.Add(eventType, eventListener);
            }

            // Delegates are immutable, so the combined delegate built on the local copy has to be
            // written back into the dictionary.
            MagicDelegate.RegisterDelegate(ref eventListener, method, register);
            eventListeners[eventType] = eventListener;
        }

        public void RegisterOnGameRunEvent<T>(OnGameRunEventDelegate method, bool register) where T : GameRunEvent
        {
            RegisterOnGameRunEvent(typeof(T), method, register);
        }

        /// <summary>
        /// Only listeners registered for evt's exact runtime type run; null events and types with
        /// no listeners are ignored.
        /// </summary>
        public void SendGameRunEvent<T>(T evt) where T : GameRunEvent
        {
            if (evt == null)
            {
                return;
            }

            OnGameRunEventDelegate eventListenersFunction = null;
            eventListeners.TryGetValue(evt.GetType(), out eventListenersFunction);

            if (eventListenersFunction != null)
            {
                eventListenersFunction(evt);
            }
        }

        public virtual void StartRun()
        {
            HasSucceedRun = false;
            HasSucceedPartialRun = false;

            // onRunStartActions run here only when the previous state was INACTIVE; restarting
            // from FAILED or SUCCEED changes the state without them. State listeners run before
            // the challenge list is rebuilt and the timer is reset, so they still see the previous
            // run's values.
            ChangeRunState(EGameRunState.RUNNING);

            onTimeActions.Clear();
            InitEndOfRunChallengeList();

            CurrentRunTimer = 0;

            // Fires last, once flags, schedule, challenges and timer are all reset.
            OnRunStart?.Invoke();
        }

        /// <summary>
        /// Returns to INACTIVE without touching the challenges, so a following StartRun goes from
        /// INACTIVE to RUNNING and runs onRunStartActions.
        /// </summary>
        public void ReinitToInactive()
        {
            HasSucceedRun = false;
            HasSucceedPartialRun = false;
            onTimeActions.Clear();
            CurrentRunTimer = 0;
            ChangeRunState(EGameRunState.INACTIVE);
        }

        /// <summary>
        /// Builds one fresh instance per data asset, in list order, passing each asset as its own
        /// data, and starts each one right away.
        /// </summary>
        public virtual void InitEndOfRunChallengeList()
        {
            endOfRunChallenges.Clear();
            foreach (var challenge in endOfRunData.Challenges)
            {
                var instancied = challenge.CreateInstance(challenge);

                endOfRunChallenges.Add(instancied);
                instancied.RunStart();
            }
        }

        public virtual void StopRun()
        {
            onTimeActions.Clear();
            // A partial success counts as success. Challenges get RunEnd only after the succeed or
            // failed actions have run, and OnRunEnd fires last.
            ChangeRunState((HasSucceedRun || HasSucceedPartialRun) ? EGameRunState.SUCCEED : EGameRunState.FAILED);

            CallEndRunOnChallengeList();

            OnRunEnd?.Invoke();
        }

        public virtual void CallEndRunOnChallengeList()
        {
            foreach (var endRunChallenge in endOfRunChallenges)
            {
                endRunChallenge.RunEnd();
            }
        }

        public virtual bool ShouldUpdateStatus()
        {
            // PAUSED and ended runs return false.
            return CurrentState == EGameRunState.RUNNING;
        }

        /// <summary>
        /// Appends a Copy of each saved challenge and starts it. Indexing endOfRunChallenges by i
        /// assumes the list was empty on entry, which ApplyLoadedData ensures by clearing it first.
        /// </summary>
        protected virtual void CheckCurrentSavedChallenges()
        {
            var savedChallenges = GetSavedChallenges();

            if(savedChallenges != null && savedChallenges.Count > 0)
            {
                for(int i = 0; i < savedChallenges.Count; i++)
                {
                    endOfRunChallenges.Add(savedChallenges[i].Copy());
                    endOfRunChallenges[i].RunStart();
                }
            }
        }

        private void ChangeRunState(EGameRunState newState)
        {
            // Does nothing when the state is unchanged, so no listener or action list runs twice.
            // Listeners are notified before the entry actions. For example, RUNNING to PAUSED and
            // back leaves lastState at PAUSED, so resuming doesn't rerun onRunStartActions.
            if (newState != CurrentState)
            {
                lastState = CurrentState;
                CurrentState = newState;

                runStateListeners?.Invoke(lastState, newState);

                if (CurrentState == EGameRunState.SUCCEED)
                {
                    endOfRunData.onRunSucceedActions?.Execute(this);
                }
                else if(CurrentState == EGameRunState.FAILED)
                {
                    endOfRunData.onRunFailedActions?.Execute(this);
                }
                else if(lastState == EGameRunState.INACTIVE && CurrentState == EGameRunState.RUNNING)
                {
                    endOfRunData.onRunStartActions?.Execute(this);
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The timer stands still while paused or ended, with no player spawned, during a
            // cinematic, or while a dialog or bubble dialog is shown.
            if (NeedToUpdateRunTimer())
            {
                CurrentRunTimer += Time.deltaTime;
                UpdateRunTimeActions();
            }
        }

        private void UpdateRunTimeActions()
        {
            // Walks backwards so that RemoveAt doesn't shift entries still to be visited.
            for (int i = onTimeActions.Count - 1; i >= 0; i--)
            {
                if (onTimeActions[i].launchAt <= CurrentRunTimer)
                {
                    onTimeActions[i].toExecute(CurrentRunTimer);

                    // Guards against callbacks that shrink the list, e.g. by unregistering or
                    // clearing, before their own removal.
                    if (i < onTimeActions.Count)
                    {
                        onTimeActions.RemoveAt(i);
                    }
                }
            }
        }

        protected virtual bool NeedToUpdateRunTimer()
        {
            return CurrentState == EGameRunState.RUNNING &&
                   PlayerSpawner.GetFirstPlayer() != null && 
                   !CinematicManager.isInCinematic &&     
                   !DialogManagerUI.singleton.IsDialogActive() && 
                   !DialogManagerUI.singleton.IsInBubbleDialog;
        }

        /// <summary>
        /// Hours are shown only when non-zero, and milliseconds use at least two digits: 3725.5 s
        /// gives 01:02:05.500 and 65.25 s gives 01:05.250.
        /// </summary>
        public virtual string GetCurrentFormatedRunTimer()
        {
            System.TimeSpan ts = System.TimeSpan.FromSeconds(CurrentRunTimer);
            System.String str = (ts.Hours > 0 ? ts.Hours.ToString("D2") + ":" : "") + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2") + "." + ts.Milliseconds.ToString("D2");
            return str;
        }

        public virtual void InitRunTimer()
        {
            CurrentRunTimer = 0;
        }

        /// <summary>
        /// evtName must be a namespace-qualified type name, because each loaded assembly is asked
        /// for it by Assembly.GetType until one matches. Unknown names are logged and, since they
        /// are not cached, scanned for again on every call.
        /// </summary>
        public System.Type GetEventTypeFromString(string evtName)
        {
            if (evtName == null || string.IsNullOrWhiteSpace(evtName) || string.IsNullOrEmpty(evtName))
            {
                MagicDebug.DebugLogError("Can't retrieve type for empty string name !");
                return null;
            }

            System.Type type = null;

            if (!stringToTypesEvents.TryGetValue(evtName, out type))
            {
                var allAssemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                foreach (var assembly in allAssemblies)
                {
                    type = assembly.GetType(evtName);

                    if (type != null)
                        break;
                }

                if (type == null)
                {
                    MagicDebug.DebugLogError($"Can't register on event {evtName} because it don't exist in any assembly. Contact a prog");
                    return type;
                }

                stringToTypesEvents.Add(evtName, type);
            }

            return type;
        }

        /// <summary>
        /// Fires any time actions now due at once, whatever the run state, instead of waiting for
        /// Update.
        /// </summary>
        public void IncreaseRunTime(float increase)
        {
            this.CurrentRunTimer += increase;
            UpdateRunTimeActions();
        }

        /// <summary>
        /// Only the timer is written here; challenges come back on load through GetSavedChallenges.
        /// </summary>
        public virtual void FillDataToSave()
        {
            PlayerData.instance.SaveRunTimer(CurrentRunTimer);
        }

        /// <summary>
        /// Sets RUNNING directly when the saved timer is positive, bypassing ChangeRunState, so no
        /// state listener or action list runs on load; with a zero timer the state is left as it
        /// was. Challenges are restored as copies of the saved ones, not as fresh instances.
        /// </summary>
        public virtual void ApplyLoadedData()
        {
            lastState = EGameRunState.INACTIVE;
            CanExecuteActions = false;

            endOfRunChallenges.Clear();
            CheckCurrentSavedChallenges();

            CurrentRunTimer = PlayerData.instance.GetCurrentRunTime();

            if (CurrentRunTimer > 0) 
            {
                CurrentState = EGameRunState.RUNNING;
            }
        }
    }
}
