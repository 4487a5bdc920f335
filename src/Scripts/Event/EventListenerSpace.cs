/*
 * Connects EventManager events to GameActions. EventListenerBehavior picks an EventListenerData
 * through flags and registers one callback per listed event index. It adds them on enable, removes
 * them on disable and swaps them when flags select different data. Each callback runs the entry's
 * sender filters and actions, then the behavior's OnReact hook. SendEventAction raises an event
 * from the caller's controller, either at once or after a delay.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Serialization;


#region Components

public class EventListenerBehavior : MagicBehavior, IFlagable, IOnEnable, IOnDisable {
    [Serializable] public class Couple : FlagDataCouple<EventListenerData> { }
    [Serializable] public class FlagToData : FlagToDataList<EventListenerData, Couple> { }

    public FlagToData allData = new FlagToData();

    public Action<object> OnReact { get; set; }

    protected override void LinkAllDependencies() { }

    /// <summary>
    /// Every listener comes from CurrentData, so it must be set before enabling.
    /// </summary>
    void AddListeners() {
        for (int i = 0; i < allData.CurrentData.listenToThis.Length; i++) {
            var savedIndex = i;
            // savedIndex gives each lambda its own copy, because a for loop variable is shared
            // across iterations. The delegate is stored on the entry so RemoveListener later gets
            // the same instance.
            allData.CurrentData.listenToThis[i].Callback = (o) => ReactMethod(o, savedIndex);
            EventManager.AddListener(allData.CurrentData.listenToThis[i].index,
                                     allData.CurrentData.listenToThis[i].Callback);
        }
    }

    void ReactMethod(object o, int i) {
        // OnReact fires after React even when React's filters dropped the event.
        allData.CurrentData.listenToThis[i].React(o, this);
        if (OnReact != null) {
            OnReact.Invoke(o);
        }
    }

    void RemoveListerners() {
        for (int i = 0; i < allData.CurrentData.listenToThis.Length; i++) {
            EventManager.RemoveListener(allData.CurrentData.listenToThis[i].index,
                                        allData.CurrentData.listenToThis[i].Callback);
        }
    }

    public void SetThisFlags(List<Flag> flags) {
        // Listeners are removed only when flags select different data. Removal has to happen
        // before the refresh replaces CurrentData, because it reads the old data's stored
        // callbacks. New listeners are added only when RefreshCurrentDataFromFlags returns true.
        if (allData.GetDataDependingOnFlags(flags) != allData.CurrentData) {
            RemoveListerners();
        }

        if (allData.RefreshCurrentDataFromFlags(flags)) {
            AddListeners();
        }
    }

    public virtual void OnDisableBehavior() {
        RemoveListerners();
    }

    public virtual void OnEnableBehavior() {
        AddListeners();
    }
}

#endregion

#region Data

public class EventListenerData : GameData {
    public EventAndFilters[] listenToThis;

    [Serializable]
    public class EventAndFilters {
        [Event] public int index;
        public bool filterByControllerType;
        public bool filterByControllerTag;
        [ControllerTypes] public List<string> controllerTypeFilters = new List<string>();
        [ControllerTags] public List<string> controllerTagsFilter = new List<string>();
        public GameAction[] reactWithThis;

        public Action<object> Callback { get; set; }

        /// <summary>
        /// Filters apply only when the sender is a MagicCustomController; any other object runs the
        /// actions. With the tag filter on, the controller needs at least one listed tag, so an
        /// empty tag list blocks every controller.
        /// </summary>
        public void React(object o, MonoBehaviour m) {
            if (filterByControllerType && o is MagicCustomController && !controllerTypeFilters.Contains(((MagicCustomController)o).controllerType)) {
                return;
            }
            if (filterByControllerTag && o is MagicCustomController) {
                if (HasGoodControllerTag((MagicCustomController)o)) {
                    EffectiveReact(m);
                }
            } else {
                EffectiveReact(m);
            }
        }

        void EffectiveReact(MonoBehaviour m) {
            for (int i = 0; i < reactWithThis.Length; i++) {
                reactWithThis[i].Action(m);
            }
        }

        /// <summary>
        /// The controller's implicit bool check fails for a null or destroyed controller, which
        /// counts as no match.
        /// </summary>
        bool HasGoodControllerTag(MagicCustomController controller) {
            if (controller) {
                for (int i = 0; i < controllerTagsFilter.Count; i++) {
                    if (controller.ContainsTag(controllerTagsFilter[i])) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

 

#endregion

#region GameAction

public class SendEventAction : GameAction {
    [Event] public int index;
    public float delay;

    /// <summary>
    /// The controller comes only from a MagicBehavior caller; otherwise null is sent as the sender.
    /// A delay of zero or less sends at once.
    /// </summary>
    public override void Action(MonoBehaviour actionCaller) {
        MagicCustomController controller = null;
        if (actionCaller != null) {
            if (actionCaller is MagicBehavior) {
                controller = (actionCaller as MagicBehavior).controller;
            }
        }

        if (delay > 0) {
            EventManager.SendDelayedMessage(controller, index, delay);
        } else {
            EventManager.SendMessage(controller, index);
        }
    }
}

#endregion
