/*
 * Base class of a hierarchical state machine in which each state refers to its parent and children
 * by ID and resolves them through the owning StateMachine. Activation searches the tree depth
 * first for a state, by tag or by reference. Every state on the path to the match becomes active,
 * with ActiveChildState pointing one level down. The per-frame calls, Enter, Exit and the action
 * checks then follow that chain of active children, while Enter and Exit write the state's tags
 * into the machine's ActiveTags. Subclasses hook in through virtual methods such as Init,
 * TransitionOverride and GetTransitionParam.
 */
using Magic;
using Magic.CoreGame.Singleton;
using Magic.Game.Consumable.Magic.CoreGame;
using Magic.Helpers;
using Magic.Player;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using System.Linq;

namespace Magic.StateMachine
{
    [Serializable]
    public abstract class State : ICloneable
    {
        public int parentStateID;
        /// <summary>
        /// Only assigned through ActiveChildState, which keeps hasActiveChild in step with it.
        /// </summary>
        [HideInInspector] State activeChildState;

        [HideInInspector] public StateMachine stateMachine;

        public List<string> tags = new List<string>();
        /// <summary>
        /// IDs are resolved through stateMachine.GetState. OnChangeChildStates removes duplicates.
        /// </summary>
        public List<int> childstatesID = new List<int>();

        /// <summary>
        /// Cached flag that lets the update methods skip the child call when no child is active.
        /// </summary>
        bool hasActiveChild;

        public abstract UnityEngine.Object LinkedData { get; }

        public StateMachine StateMachine { get { return stateMachine; } set { stateMachine = value; } }

        public List<int> ChildstatesID { get => childstatesID; set => childstatesID = value; }

        public int ParentStateID { get => parentStateID; set => parentStateID = value; }
        /// <summary>
        /// Every state name constant gathered by StateNames.AllNames.
        /// </summary>
        public string[] AllPossibleStates => StateNames.AllNames;

        public State ActiveChildState
        {
            get => activeChildState;
            set
            {
                activeChildState = value;
                hasActiveChild = value != null;
            }
        }

        /// <summary>
        /// Grows by Time.deltaTime in UpdateState only while active. Enter, Exit and DesactivateAll
        /// reset it to zero.
        /// </summary>
        public float timeSinceInState { get; set; }

        public bool isActive { get; set; }

        /// <summary>
        /// The base returns null. Subclasses such as EmptyState return a real copy.
        /// </summary>
        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// Constructor of the base state
        /// </summary>
        public State()
        {
            isActive = false;
            // -1 is the no-parent value, the same one RemoveState restores.
            ParentStateID = -1;
            ActiveChildState = null;
            tags = new List<string>();
        }

        /// <summary>
        /// Function use to modified all child to this state when the child id list change on inspector
        /// </summary>
        public void OnChangeChildStates()
        {
            // Duplicates are dropped first so that a child listed twice is not processed twice.
            childstatesID = childstatesID.Distinct().ToList();



            for (int j = 0; j < ChildstatesID.Count; j++)
            {
                State state = stateMachine.GetState(childstatesID[j]);

                if (state != null)
                {
                    // Each child records this state's index in the machine as its parent, then
                    // repeats the pass on its own children. The whole subtree thus has consistent
                    // parent IDs before LinkAllDependencies runs.
                    state.ParentStateID = stateMachine.GetStateIndex(this);

                    if (stateMachine)
                    {
                        state.stateMachine = stateMachine;
                        state.OnChangeChildStates();
                    }
                }
            }

            LinkAllDependencies();
        }


        //--------------------------STATE MACHINE CYCLE---------------------------


        /// <summary>
        /// Init any data's and stuff we need
        /// </summary>
        public virtual void Init()
        {

        }

        /// <summary>
        /// Execute when the state is activate
        /// </summary>
        public virtual void Enter()
        {
            // The active child is entered only when this state is already active, as it is after
            // ActivateStateType has marked the path.
            if (isActive)
                if (ActiveChildState != null)
                    ActiveChildState.Enter();
            foreach (string s in tags)
            {
                // Each tag is marked true here. Exit and DesactivateAll mark it false again.
                stateMachine.ActiveTags[s] = true;
            }
            timeSinceInState = 0;
        }

        /// <summary>
        /// Update the state (Called on Update - Normal updtate called in gameloop)
        /// </summary>
        public virtual void UpdateState()
        {
            // The active child is updated before this state's own timer advances.
            if (isActive)
                if (hasActiveChild)
                    ActiveChildState.UpdateState();

            if (isActive)
                timeSinceInState += Time.deltaTime;
        }

        /// <summary>
        /// Call when child are destroy
        /// </summary>
        public virtual void OnDestroy()
        {
            if (ChildstatesID != null)
                foreach (int item in ChildstatesID)
                {
                    var s = stateMachine.GetState(item);

                    if (s != null)
                        s.OnDestroy();
                }
        }

        /// <summary>
        /// Update the state (Called on FixedUpdate - Normal updtate called in gameloop)
        /// </summary>
        public virtual void FixedUpdateState()
        {
            if (isActive)
            {
                if (hasActiveChild)
                    ActiveChildState.FixedUpdateState();
            }
        }

        /// <summary>
        /// Update the state (Called on LateUpdate - Normal updtate called in gameloop)
        /// </summary>
        public virtual void LateUpdateState()
        {
            if (isActive)
            {
                if (hasActiveChild)
                    ActiveChildState.LateUpdateState();
            }
        }

        public virtual void FixedUpdatePlayerIAState()
        {
            if (isActive)
            {
                if (hasActiveChild)
                    ActiveChildState.FixedUpdatePlayerIAState();
            }
        }

        /// <summary>
        /// Execute when the state is desactivate
        /// </summary>
        public virtual void Exit()
        {
            // Children exit before this state clears its own tags. isActive is left unchanged.
            if (isActive)
            {
                if (hasActiveChild)
                    ActiveChildState.Exit();
            }
            foreach (string s in tags)
            {
                stateMachine.ActiveTags[s] = false;
            }
            timeSinceInState = 0;
        }

        //==============


        /// <summary>
        /// Try to activate the state with the param tag.
        /// </summary>
        /// <param name="tag">Name to search in tags</param>
        /// <param name="param">Data send to the Exit of the inActiveState and the Enter of the activeState</param>
        /// <returns></returns>
        public bool ActivateStateType(string tag, ref bool shouldStop, object param = null)
        {
            // Depth-first search. If this state carries the tag, it is the target. Otherwise each
            // child is tried in list order, and the first that succeeds becomes ActiveChildState.
            // Example: root R has child A tagged Dash. R does not hold Dash, so A is tried. A
            // holds it and is activated with no active child, and R gets isActive true and
            // ActiveChildState A.
            bool res = false;

            // An empty tag never matches here, so it only reaches the child search.
            if (tag != "" && tags.Contains(tag))
            {
                if (TransitionOverride(tag))
                {
                    // This is called while the previous isActive and ActiveChildState still hold.
                    GetTransitionParam(param);

                    res = true;
                    isActive = true;
                    ActiveChildState = null;
                }
                else
                {
                    // The target refused through TransitionOverride. shouldStop tells the caller
                    // that the tag was found but rejected.
                    shouldStop = true;
                    return false;
                }
            }
            else
            {
                // An ancestor that refuses stops the search below it without setting shouldStop.
                if (!TransitionOverride(tag)) return false;

                foreach (int id in ChildstatesID)
                {
                    State s = stateMachine.GetState(id);

                    if (s.ActivateStateType(tag, ref shouldStop, param))
                    {
                        res = true;

                        isActive = true;
                        ActiveChildState = s;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Try to activate the state directly. 
        /// </summary>
        /// <param name="newState">State to activate</param>
        /// <param name="param">Data send to the Exit of the inActiveState and the Enter of the activeState</param>
        /// <returns></returns>
        public bool ActivateStateType(State newState, ref bool shouldStop, object param = null)
        {
            bool res = false;


            // Same search, matched by reference instead of tag. TransitionOverride is asked with
            // an empty tag.
            if (this == newState)
            {
                if (TransitionOverride(""))
                {
                    GetTransitionParam(param);

                    // Unlike the tag overload, the matched state keeps its current
                    // ActiveChildState.
                    isActive = true;
                    res = true;
                }
                else
                {
                    shouldStop = true;
                    return false;
                }
            }
            else
            {
                if (!TransitionOverride("")) return false;

                foreach (int id in ChildstatesID)
                {
                    State s = stateMachine.GetState(id);

                    if (s.ActivateStateType(newState, ref shouldStop, param))
                    {
                        res = true;

                        isActive = true;
                        ActiveChildState = s;
                        break;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Desactivate this state and all child state.
        /// </summary>
        public void DesactivateAll()
        {
            // Resets the whole subtree whether or not each state was active, clearing tags and
            // timers on the way down.
            isActive = false;
            ActiveChildState = null;
            foreach (string s in tags)
            {
                stateMachine.ActiveTags[s] = false;
            }
            timeSinceInState = 0;

            foreach (int id in ChildstatesID)
            {
                stateMachine.GetState(id).DesactivateAll();
            }
        }

        public virtual void ReceiveMessage(Enum enumValue, ref object value)
        {

        }

        public virtual void ReceiveMessage(Enum enumValue, object value = null)
        {

        }

        /// <summary>
        /// Init for the state and all his child.
        /// </summary>
        public void InitAll()
        {
            // Each state's own Init runs before its children's, top down.
            Init();

            for (int j = 0; j < ChildstatesID.Count; j++)
            {
                stateMachine.GetState(ChildstatesID[j]).InitAll();
            }
        }

        public virtual bool TransitionOverride(string tag = "")
        {
            return true;
        }

        public virtual bool CanPerformSpecificAction(int actionType)
        {
            // An action is allowed only if every state along the active chain allows it.
            if (isActive && activeChildState != null)
            {
                if (!activeChildState.CanPerformSpecificAction(actionType))
                    return false;
            }

            return true;
        }

        public virtual bool CanExitState(string nextStateTag)
        {
            // A state whose parent does not resolve allows the exit. Otherwise the parent decides,
            // so the answer stays true unless an ancestor overrides this method.
            if (stateMachine.GetState(ParentStateID) == null) return true;

            var parentState = stateMachine.GetState(ParentStateID);

            return parentState.CanExitState(nextStateTag);
        }

        public virtual bool CanEnterState()
        {
            // Same upward walk as CanExitState, for entering.
            if (stateMachine.GetState(ParentStateID) == null) return true;

            var parentState = stateMachine.GetState(ParentStateID);

            return parentState.CanEnterState();
        }


        public virtual void GetTransitionParam(object param)
        {
            if (isActive && ActiveChildState != null)
                ActiveChildState.GetTransitionParam(param);
        }

        public virtual void OnValidate()
        {
            foreach (int id in ChildstatesID)
            {
                var s = stateMachine.GetState(id);
                s.OnValidate();
            }
        }

        /// <summary>
        /// Get a sub state with the input tag
        /// </summary>
        /// <param name="tag">Tag to search</param>
        /// <returns>The sub state with the tag</returns>
        public State GetState(string tag)
        {
            // This state is checked before its children, and the first match in child order is
            // returned. An empty tag never matches.
            if (tag != "")
            {
                if (tags.ContainsCustom(tag))
                {
                    return this;
                }
            }

            State s = null;
            for (int j = 0; j < ChildstatesID.Count; j++)
            {
                s = stateMachine.GetState(ChildstatesID[j]).GetState(tag);
                if (s != null)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Free the state data with his child
        /// </summary>
        public void RemoveState()
        {
            try
            {
                //Parcour the childs
                for (int i = ChildstatesID.Count - 1; i >= 0; i--)
                {
                    // Each child's RemoveState removes its ID from this state's childstatesID,
                    // which is why the loop runs backwards.
                    stateMachine.GetState(ChildstatesID[i]).RemoveState();
                }

                //Remove active child and parent
                if (stateMachine.GetState(ParentStateID).ActiveChildState == this)
                    stateMachine.GetState(ParentStateID).ActiveChildState = null;

                // Unlinks this state from its parent's child list by its index in the machine. Any
                // failure is logged, and the local links are still reset below.
                stateMachine.GetState(ParentStateID).childstatesID.Remove(stateMachine.GetStateIndex(this));
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }

            ParentStateID = -1;
            // After removal, the state has no parent and no children.
            ChildstatesID.Clear();
        }

        public virtual void LinkAllDependencies()
        {
            for (int i = 0; i < ChildstatesID.Count; i++)
            {
                var state = stateMachine.GetState(ChildstatesID[i]);
                if (state != null)
                {
                    state.LinkAllDependencies();
                }
            }
        }

        public void ApplyFlagsToAll(List<Flag> allFlags)
        {
            // Only states that implement IFlagable take the flags, but the walk still continues
            // into the children.
            if (this is IFlagable flagable)
                flagable.SetThisFlags(allFlags);

            if (stateMachine)
                for (int i = 0; i < ChildstatesID.Count; i++)
                {
                    stateMachine.GetState(ChildstatesID[i]).ApplyFlagsToAll(allFlags);
                }
        }
    }
}
