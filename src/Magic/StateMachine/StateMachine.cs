/*
 * Runs a hierarchical state machine whose states live in the flat allStates list. Index 0 holds
 * the root EmptyState, and parent and child links are stored as indices (ParentStateID,
 * ChildstatesID). Unity lifecycle hooks are forwarded to the root state. On start,
 * InitStateMachine runs once until ResetStateMachine clears its flag; it initialises every state,
 * asks the root to activate the initial tag and enters the root. TransitionTo walks up from the
 * deepest active state until one accepts the requested tag, exits the states it passed and enters
 * the new one, while ActiveTags backs IsStateActive lookups.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.StateMachine
{
    [Serializable]
    [DisallowMultipleComponent]
    public class StateMachine : MagicBehavior, IOnAwake, IOnEnable, IOnDisable, IOnStart, IOnUpdate, IOnLateUpdate, IOnFixedUpdate, IOnDestroy, IFlagable
    {

        public string initialStateTag;

        [UnityEngine.SerializeReference]
        public List<State> allStates = new List<State>() { new EmptyState() };

        public MagicCustomController CustomController
        {
            get { return controller; }
        }
        public bool ShouldUpdate { get; set; } = true;
        public bool GlobalCanChangeState { get; set; } = true;

        /// <summary>
        /// Holds the allStates index of the deepest active state before the last transition, read
        /// by GetPreviousStateName. It starts at 0, the root.
        /// </summary>
        private int previousState;
        private int currentState;
        /// <summary>
        /// Guards GlobalInit's setup. DoItOnlyOnce sets it back to false first, so each call to
        /// DoItOnlyOnce reruns that setup.
        /// </summary>
        private bool globalInit = false;
        /// <summary>
        /// Set once InitStateMachine has run. The enable and disable hooks touch the root only
        /// after that, and ResetStateMachine clears it so the next start initialises again.
        /// </summary>
        private bool initStateMachineAlreadyCalled;
        public Dictionary<string, bool> ActiveTags { get; set; } = new Dictionary<string, bool>();
        private string[] GetAllStateNames { get { return StateNames.AllNames; } }
        /// <summary>
        /// Set by ForceStart. When not empty, it replaces the initial tag on the next
        /// initialisation.
        /// </summary>
        private string overrideFirstState;

        /// <summary>
        /// The "as" cast yields null when slot 0 does not hold an EmptyState; GlobalInit then puts
        /// a new one there.
        /// </summary>
        public EmptyState rootState
        {
            get { return (allStates[0] as EmptyState); }
            private set { allStates[0] = value; }
        }

        /// <summary>
        /// With no controller, the machine is reset immediately, which clears the tag values and
        /// drops the init flag.
        /// </summary>
        public void OnAwake()
        {
            DoItOnlyOnce();
            if (controller == null)
            {
                ResetStateMachine();
            }
        }

        public void OnStart()
        {
            StartStateMachine();
        }


        /// <summary>
        /// Re-enabling after the first start re-activates initialStateTag from the root. It does
        /// not restore whichever state was active when the component was disabled.
        /// </summary>
        public void OnEnableBehavior()
        {
            if (initStateMachineAlreadyCalled)
                RefreshBaseState(initialStateTag);
        }
        public void OnDisableBehavior()
        {
            if (initStateMachineAlreadyCalled)
                rootState.Exit();
        }

        public virtual void ResetStateMachine()
        {
            if (!globalInit)
                DoItOnlyOnce();
            initStateMachineAlreadyCalled = false;
            ClearTags();

        }

        public virtual void StartStateMachine()
        {
            InitStateMachine(initialStateTag);
        }

        public virtual void DoItOnlyOnce()
        {
            globalInit = false;
            GlobalInit();
        }

        public State GetState(int index)
        {
            if (index >= 0 && index < allStates.Count)
            {
                return allStates[index];
            }
            return null;
        }

        /// <summary>
        /// Looks up the stored instance by reference, falling back to the first state of the same
        /// type, so a fresh instance of a type removes the existing one. Removing from allStates
        /// shifts later states one slot left, so every child index list drops the removed index and
        /// decrements higher ones. Example: removing index 2 turns children [1, 2, 4] into [1, 3].
        /// </summary>
        public void RemoveState(State state)
        {
            Type stateType = state.GetType();

            state = allStates.Find((State s) => ReferenceEquals(s, state)) ?? allStates.Find((State s) => s.GetType() == stateType);
            if (state == null)
            {
                MagicDebug.DebugLogError(string.Format("Couldn't remove state of type : {0} as it wasn't found in the statemachine", stateType));
                return;
            }
            state.RemoveState();
            int index = GetStateIndex(state);
            for (int i = 0; i < allStates.Count; i++)
            {
                for (int j = 0; j < (allStates[i]).ChildstatesID.Count; j++)
                {
                    if ((allStates[i]).ChildstatesID[j] == index)
                    {
                        (allStates[i]).ChildstatesID.RemoveAt(j);
                    }
                    if (j < allStates[i].ChildstatesID.Count && (allStates[i]).ChildstatesID[j] > index)
                    {
                        (allStates[i]).ChildstatesID[j]--;
                    }
                }

            }
            allStates.Remove(state);
        }

        /// <summary>
        /// Reindexes children in the same way as RemoveState but works by position, skipping null
        /// slots.
        /// </summary>
        public void RemoveStateAt(int id)
        {

            for (int i = 0; i < allStates.Count; i++)
            {
                if (allStates[i] != null)
                {
                    for (int j = 0; j < (allStates[i]).ChildstatesID.Count; j++)
                    {
                        if ((allStates[i]).ChildstatesID[j] == id)
                        {
                            (allStates[i]).ChildstatesID.RemoveAt(j);
                        }
                        if (j < allStates[i].ChildstatesID.Count && (allStates[i]).ChildstatesID[j] > id)
                        {
                            (allStates[i]).ChildstatesID[j]--;
                        }
                    }
                }
            }
            allStates.RemoveAt(id);
        }

        public int GetStateIndex(State state)
        {
            return allStates.IndexOf(state);
        }

        public void FillTags(int stateID)
        {
            State state = GetState(stateID);
            if (state != null)
            {
                FillTags(state);
            }
        }

        /// <summary>
        /// Adds each tag of the state and its descendants to ActiveTags as false while keeping
        /// existing values. The recursion goes through GetState(int), which returns null for
        /// out-of-range indices, so those are skipped.
        /// </summary>
        public void FillTags(State state)
        {
            for (int i = 0; i < state.tags.Count; i++)
            {
                if (!ActiveTags.ContainsKey(state.tags[i]))
                    ActiveTags[state.tags[i]] = false;
            }

            for (int i = 0; i < state.ChildstatesID.Count; i++)
            {
                FillTags(state.ChildstatesID[i]);
            }
        }
        /// <summary>
        /// Keys are copied into a list before the loop writes to the dictionary. Every tag stays as
        /// a key and is only reset to false.
        /// </summary>
        public void ClearTags()
        {
            List<string> allKeys = ActiveTags.Keys.ToList<string>();
            for (int i = 0; i < allKeys.Count; i++)
            {
                ActiveTags[allKeys[i]] = false;
            }
        }

        /// <summary>
        /// Ensures a root exists, marks it as having no parent (-1) and points it back at this
        /// machine. An index of -1 makes GetState(int) return null, which is what ends the upward
        /// walk in transitions.
        /// </summary>
        public virtual void GlobalInit()
        {
            if (!globalInit)
            {
                globalInit = true;
                if (rootState == null)
                {
                    rootState = new EmptyState();
                }
                rootState.ParentStateID = -1;
                rootState.StateMachine = this;
            }

        }

        List<State> statesToExit = new List<State>();

        public void ForceStart(string overrideFirstState = "")
        {
            this.overrideFirstState = overrideFirstState;
            StartStateMachine();
        }

        /// <summary>
        /// Runs only until the init flag is set, and a non-empty overrideFirstState takes
        /// precedence over the tag argument.
        /// </summary>
        protected virtual void InitStateMachine(string tag, object param = null)
        {
            if (!initStateMachineAlreadyCalled)
            {
                if (!string.IsNullOrEmpty(overrideFirstState))
                {
                    tag = overrideFirstState;
                }
                initStateMachineAlreadyCalled = true;
                InitAll();
                RefreshBaseState(tag);
            }
        }

        /// <summary>
        /// Deactivates the whole tree, asks the root to activate the tag, enters the root, then
        /// registers the tree's tags in ActiveTags.
        /// </summary>
        protected virtual void RefreshBaseState(string tag)
        {
            bool found = false;
            rootState.DesactivateAll();
            rootState.ActivateStateType(tag, ref found);

            rootState.Enter();
            FillTags(rootState);
        }

        public virtual void OnUpdate()
        {
            if (!ShouldUpdate)
                return;
            rootState.UpdateState();
        }
        public virtual void OnFixedUpdate()
        {
            rootState.FixedUpdateState();
        }
        public virtual void OnLateUpdate()
        {
            rootState.LateUpdateState();
        }
        public void OnDestroyBehavior()
        {
            rootState.OnDestroy();
        }

        public bool CanPerformSpecificAction(int actionType)
        {
            return rootState.CanPerformSpecificAction(actionType);
        }

        public void TransitionTo(string tagParam, object param = null, bool forceTransition = false)
        {
            if (!GlobalCanChangeState)
                return;
            EffectiveTransitionTo(tagParam, param, forceTransition);
        }

        /// <summary>
        /// Starting at the deepest active state, each state up the parent chain is asked to
        /// activate the tag. The first that does, or that sets stayInActive, becomes the target,
        /// and each state passed before it is queued for exit if CanExitState allows it or
        /// forceTransition is set. Example: in the chain Root &gt; Move &gt; Run, if Run's
        /// ActivateStateType returns false and Move's returns true, Run is exited and Move's
        /// ActiveChildState is entered. A single refusing state cancels the whole transition.
        /// </summary>
        protected void EffectiveTransitionTo(string tag, object param, bool forceTransition = false)
        {
            State lowestActiveState = GetLowestActiveState(rootState);
            bool canExitStates = lowestActiveState.CanExitState(tag);
            if (!canExitStates && !forceTransition)
            {
                //meme si tt les etats au dessus peuvent sort on force pas
                return;
            }
            State lastValidState = lowestActiveState;
            State currentState = lowestActiveState;

            statesToExit.Clear();
            State nextState = null;
            bool stayInActive = false;
            {
                while (currentState != null)
                {
                    if (currentState.ActivateStateType(tag, ref stayInActive, param) || stayInActive)
                    {
                        nextState = currentState;
                        break;
                    }

                    var currentStateBuff = currentState;
                    if (!currentStateBuff.CanExitState(tag) && !forceTransition)
                    {
                        //au moins un etat veux pas sortir 
                        return;
                    }
                    statesToExit.Add(currentStateBuff);

                    currentState = GetState(currentState.ParentStateID);

                }

            }
            // When stayInActive comes back true, no state is exited or entered even though a
            // target was found. If no state accepted the tag, nextState stays null and nothing
            // changes.
            if (nextState != null && !stayInActive)
            {
                ExitOldStates(nextState, statesToExit);
                previousState = GetStateIndex(lastValidState);
                EnterNewStates(lowestActiveState, nextState, param);
            }

        }

        /// <summary>
        /// For each exited state, clears its parent's ActiveChildState unless that parent is the
        /// target. This keeps the target's ActiveChildState intact for EnterNewStates to enter.
        /// </summary>
        private void ExitOldStates(State nextState, List<State> statesToExit)
        {
            for (int i = 0; i < statesToExit.Count; i++)
            {
                State parent = GetState(statesToExit[i].ParentStateID);
                if (parent != null && parent != nextState)
                {
                    parent.ActiveChildState = null;
                }
                statesToExit[i].isActive = false;
                statesToExit[i].Exit();
            }
        }

        /// <summary>
        /// If the target has an active child, that child receives param and is entered. If the
        /// target was already the deepest active state, it is exited and re-entered without
        /// receiving param. Otherwise the target itself receives param and is entered.
        /// </summary>
        private static void EnterNewStates(State lowestState, State nextState, object param = null)
        {
            if (nextState != null && nextState.ActiveChildState != null)
            {
                nextState.ActiveChildState.GetTransitionParam(param);
                nextState.ActiveChildState.Enter();
            }
            else
            {
                if (nextState == lowestState)
                {
                    nextState.Exit();
                    nextState.Enter();

                }
                else if (nextState != null)
                {
                    nextState.GetTransitionParam(param);
                    nextState.Enter();
                }
            }
        }

        public State GetLowestActiveState(State state)
        {
            if (state.ActiveChildState == null)
                return state;
            else
                return GetLowestActiveState(state.ActiveChildState);
        }

        public string GetLowestActiveStateTag()
        {
            return GetLowestActiveState(rootState).tags.FirstOrDefault<string>();
        }
        public List<string> GetLowestActiveStateTags()
        {
            return GetLowestActiveState(rootState).tags;
        }



        public void SendMessageToStateMachine(Enum enumValue, object value = null)
        {
            SendMessageToState(rootState, enumValue, value);
        }

        public void SendMessageToStateMachineRef(Enum enumValue, ref object value)
        {
            SendMessageToState(rootState, enumValue, ref value);
        }
        /// <summary>
        /// Delivers the message to each state on the active chain from the root down, parent before
        /// child. With the ref overload, a state can change the value that deeper states then
        /// receive.
        /// </summary>
        protected void SendMessageToState(State state, Enum enumValue, ref object value)
        {
            if (state == null)
            {
                return;
            }
            if (state.ActiveChildState == null)
            {
                state.ReceiveMessage(enumValue, ref value);
            }
            else
            {
                state.ReceiveMessage(enumValue, ref value);
                SendMessageToState(state.ActiveChildState, enumValue, ref value);
            }
        }

        protected void SendMessageToState(State state, Enum enumValue, object value=null)
        {
            if (state == null)
            {
                return;
            }
            if (state.ActiveChildState == null)
            {
                state.ReceiveMessage(enumValue, value);
            }
            else
            {
                state.ReceiveMessage(enumValue, value);
                SendMessageToState(state.ActiveChildState, enumValue, value);
            }
        }

        /// <summary>
        /// An unknown tag makes the dictionary lookup throw; the catch then adds it as false and
        /// the method returns false.
        /// </summary>
        public bool IsStateActive(string tag)
        {
            bool active = false;
            try
            {
                active = ActiveTags[tag];
            }
            catch
            {
                ActiveTags[tag] = false;
            }
            return active;
        }

        private void InitAll()
        {
            rootState.InitAll();
        }

        public State GetState(string state)
        {
            return rootState.GetState(state);
        }

        /// <summary>
        /// Before any transition previousState is still 0, so this reports the root's first tag, or
        /// null if the root has none.
        /// </summary>
        public string GetPreviousStateName()
        {
            State state = GetState(previousState);
            if (state == null)
                return "";
            return state.tags.FirstOrDefault<string>();
        }

        protected override void LinkAllDependencies()
        {
            if (rootState != null)
                rootState.LinkAllDependencies();
            UpdateLinks();
        }

        public State DeepCopy(State tocopy)
        {
            return (State)tocopy.Clone();
        }


        private void RootStateChanged()
        {
            UpdateLinks();
        }

        /// <summary>
        /// Null slots are removed through RemoveStateAt so child indices stay consistent. Stepping
        /// i back is needed because the following state has moved into slot i.
        /// </summary>
        private void UpdateLinks()
        {
            for (int i = 0; i < allStates.Count; i++)
            {
                if (allStates[i] == null)
                {
                    RemoveStateAt(i);
                    i--;
                }
            }

            if (rootState != null)
            {
                if (rootState.stateMachine == null)
                {
                    rootState.stateMachine = this;
                }
                rootState.OnChangeChildStates();
            }
        }



        /// <summary>
        /// Flags reach states only through the root, and nothing happens while no root exists.
        /// </summary>
        public void SetThisFlags(List<Flag> flags)
        {
            if (rootState != null)
            {
                rootState.ApplyFlagsToAll(flags);
            }
        }
    }
}
