/*
 * Keeps the active list of global data modifiers, with a permanent subset, and computes a Handle's
 * current value by folding every matching variable modifier over the handle's default value.
 * Handles and random lists record themselves once through CheckHandleInit and CheckRandomListInit
 * and subscribe change listeners. Listeners are keyed by variable name, optionally with a "/tag"
 * suffix, or by random list tag. Each add or remove notifies only the keys the modifier touches,
 * while clears notify every listener. Through ISaved, the current list is written to and restored
 * from the current save slot as IDs. The init records are pruned of nulls when an unload ends and
 * cleared on destroy.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class GlobalDataModifierManager : SingletonMagic<GlobalDataModifierManager>, ISaved {
    /// <summary>
    /// Every active modifier in order of addition; this order is the order CheckHandleValueInternal
    /// applies them in.
    /// </summary>
    private List<GlobalDataModifier> currentModifiers = new List<GlobalDataModifier>();
    /// <summary>
    /// Subset of currentModifiers flagged permanent; ClearCurrentModifiers without its flag keeps
    /// these, and RemoveModifier drops from here only when asked.
    /// </summary>
    private List<GlobalDataModifier> permanentModifier = new List<GlobalDataModifier>();

    #region Property
    public List<GlobalDataModifier> CurrentModifiers => currentModifiers;
    public List<GlobalDataModifier> PermanentModifiers => permanentModifier;
    #endregion

    //Handle init
    private HashSet<object> initHandle = new HashSet<object>();
    /// <summary>
    /// Random lists that passed CheckRandomListInit; on destroy each non-null one has its init flag
    /// set back to false before the list is cleared.
    /// </summary>
    private List<RandomList> initRandomList = new List<RandomList>();

    //Callback Subscription
    public delegate void OnModifierListChange();
    public delegate void OnRandomListModifierListChange();
    /// <summary>
    /// Listeners keyed by a handle's name, or that name plus "/" and a tag, e.g.
    /// "BasicGun/coolDown" or "BasicGun/coolDown/fire".
    /// </summary>
    private Dictionary<string, OnModifierListChange> modifiersChangeListeners = new Dictionary<string, OnModifierListChange>();
    /// <summary>
    /// Random list listeners keyed by tag, or by "NO_TAG" for modifiers with no tag filter.
    /// </summary>
    private Dictionary<string, OnRandomListModifierListChange> randomListModifiersChangeListeners = new Dictionary<string, OnRandomListModifierListChange>();

    //Cache
    private List<Delegate> buffer = new List<Delegate>(100);

    #region MonoBehaviours

    /// <summary>
    /// Paired with OnDisable so OnFinishUnload is subscribed only while this component is enabled.
    /// </summary>
    public void OnEnable () {
        LoadSchedulerNotifier.OnUnloadEnd += OnFinishUnload;
    }

    public void OnDisable () {
        LoadSchedulerNotifier.OnUnloadEnd -= OnFinishUnload;
    }

    #endregion


    #region Modifier Add & Remove
    public void AddModifier (GlobalDataModifier modifier) {
        if (modifier == null) return;

        currentModifiers.Add(modifier);
        // Permanent modifiers are kept in both lists; temporary ones are also handed to
        // TemporaryEffectManager with their event, maximum event count and filters.
        if (modifier.permanentModifier) permanentModifier.Add(modifier);
        if (modifier.modifierIsTemporary) SingletonMagic<TemporaryEffectManager>.singleton.AddTemporaryEffect(modifier, modifier.eventToListen, modifier.nbMaxEvent, TemporaryEffectManager.EffectType.modifier, modifier.eventFilters);

        // Only listeners for the keys this modifier touches are notified.
        this.DispatchModifiersChanged(modifier);
    }

    public void AddUniqueModifier (GlobalDataModifier modifier) {
        if (modifier == null) return;

        // Unlike AddModifier, no temporary effect is registered here.
        currentModifiers.AddUniqueList(modifier);
        if (modifier.permanentModifier) permanentModifier.AddUniqueList(modifier);

        this.DispatchModifiersChanged(modifier);
    }

    public void RemoveModifier (GlobalDataModifier modifier, bool removeFromPermanent = false) {
        if (modifier == null) return;

        currentModifiers.Remove(modifier);
        // By default a permanent modifier stays in PermanentModifiers after leaving the current
        // list.
        if (modifier.permanentModifier && removeFromPermanent) permanentModifier.Remove(modifier);

        this.DispatchModifiersChanged(modifier);
    }

    public void ClearCurrentModifiers (bool clearPermanent = false) {
        //Clear all modifiers
        if (clearPermanent) {
            currentModifiers.Clear();
            permanentModifier.Clear();
        } else {
            // Removes only non-permanent entries; i-- revisits the index after RemoveAt shifts the
            // list, e.g. [temporary A, permanent B] removes A at 0 and then checks B at 0.
            for (int i = 0; i < currentModifiers.Count; i++) {
                if (!currentModifiers[i].permanentModifier) {
                    currentModifiers.RemoveAt(i);
                    i--;
                    continue;
                }
            }
        }

        // Individual removals are not tracked, so every listener in both dictionaries is notified.
        this.DispatchAllModifiersChanged();
    }

    public void ClearPermanentModifiers () {
        for (int i = 0; i < permanentModifier.Count; i++) {
            // Each permanent modifier is taken out of the current list first so none stays active
            // once the permanent list is emptied.
            if (currentModifiers.Contains(permanentModifier[i])) currentModifiers.Remove(permanentModifier[i]);
        }
        permanentModifier.Clear();

        this.DispatchAllModifiersChanged();
    }
    #endregion

    #region Modifier Handling
    //Call by handle
    public T CheckHandleValue<T>(Handle<T> handle, MagicCustomController controller) where T : struct {
        return this.CheckHandleValueInternal(handle, controller, null);
    }

    public T CheckHandleValue<T> (Handle<T> handle, MagicCustomController controller, List<GlobalDataModifier> excludeModifiers) where T : struct {
        return this.CheckHandleValueInternal(handle, controller, excludeModifiers);
    }

    /// <summary>
    /// Starts from handle.defaultValue and folds every matching variable modifier over it in list
    /// order: with matches A then B the result is B.ComputeValue(A.ComputeValue(default)).
    /// </summary>
    private T CheckHandleValueInternal<T> (Handle<T> handle, MagicCustomController controller, List<GlobalDataModifier> excludeModifiers) where T : struct {
        T value = handle.defaultValue;
        List<GlobalDataModifier.VariableModifier> allAddedModifiers = new List<GlobalDataModifier.VariableModifier>();

        for (int i = 0; i < currentModifiers.Count; i++) {
            if (excludeModifiers.ContainsModifier(currentModifiers[i])) continue;

            for (int j = 0; j < currentModifiers[i].modifiers.Count; j++) {
                if (CanApplyModifier(currentModifiers[i].modifiers[j], handle, controller)) allAddedModifiers.Add(currentModifiers[i].modifiers[j]);
            }
        }

        //Handle all modifiers order
        for (int m = 0; m < allAddedModifiers.Count; m++) {
            value = allAddedModifiers[m].ComputeValue(value, handle);
        }

        return value;
    }

    private bool CanApplyModifier<T> (GlobalDataModifier.VariableModifier modifier, Handle<T> handle, MagicCustomController controller) where T : struct {
        // touchedVariable must equal HandleName exactly, and the modifier's own filter must accept
        // the controller and handle.
        return modifier.touchedVariable == handle.HandleName && modifier.CheckFilter<T>(controller, handle);
    }

    public bool CanApplyRandomListModifier (GlobalDataModifier.RandomListModifier modifier, ObjectContainer randomListItem) {
        return modifier.CheckFilter(randomListItem);
    }
    #endregion

    #region Modifier Dispatcher
    public void RegisterOnModifiersListChange (string variableName, OnModifierListChange listener, bool register) {
        this.RegisterOnDelegateDictionary(modifiersChangeListeners, variableName, listener, register);
    }

    public void RegisterOnRandomListModifiersListChange (string variableName, OnRandomListModifierListChange listener, bool register) {
        this.RegisterOnDelegateDictionary(randomListModifiersChangeListeners, variableName, listener, register);
    }

    /// <summary>
    /// Ignores a null key. A missing key is added with a null delegate, the listener is combined
    /// into or removed from a local copy, and the result is written back because delegates are
    /// immutable and the dictionary holds its own reference.
    /// </summary>
    private void RegisterOnDelegateDictionary<T> (Dictionary<string, T> allListeners, string key, T listener, bool register) where T : Delegate {
        if (key == null) return;

        T allDirectoryListeners;
        if (!allListeners.TryGetValue(key, out allDirectoryListeners)) {
            allListeners.Add(key, allDirectoryListeners);
        }

        MagicDelegate.RegisterDelegate(ref allDirectoryListeners, listener, register);
        allListeners[key] = allDirectoryListeners;
    }

    //Called by Add/Remove modifiers
    private void DispatchModifiersChanged(GlobalDataModifier modifier) {
        //For all Variable Modifier, dispatch to change
        foreach (GlobalDataModifier.VariableModifier varMod in modifier.modifiers) {
            // Keys match those a Handle registers: the bare touched variable, or one key per tag
            // as variable plus "/" plus tag.
            if (varMod.variableTagsFilter.Count == 0) {
                this.DispatchListenersIfExists(modifiersChangeListeners, varMod.touchedVariable);
            } else {
                foreach (string tag in varMod.variableTagsFilter) {
                    this.DispatchListenersIfExists(modifiersChangeListeners, varMod.touchedVariable + "/" + tag);
                }
            }
        }

        //For all Rand Modifer, dispatch to change
        foreach (GlobalDataModifier.RandomListModifier rListMod in modifier.randomListModifiers) {
            // A random list modifier with no tag filter notifies the "NO_TAG" key.
            if (rListMod.randomListTagFilter.Count == 0) {
                this.DispatchListenersIfExists(randomListModifiersChangeListeners, "NO_TAG");
            } else {
                foreach (string tag in rListMod.randomListTagFilter) {
                    this.DispatchListenersIfExists(randomListModifiersChangeListeners, tag);
                }
            }
        }
    }

    private void DispatchAllModifiersChanged() {
        this.DispatchAllListenersOfDictionary(modifiersChangeListeners);
        this.DispatchAllListenersOfDictionary(randomListModifiersChangeListeners);
    }

    private void DispatchListenersIfExists<T>(Dictionary<string, T> allListenersByTag, string tagToDispatch) where T : Delegate {
        if (tagToDispatch == null) return;

        T delegateToDispatch;
        // DynamicInvoke is used because T is only known as Delegate; ?. covers keys whose stored
        // delegate is null.
        if (allListenersByTag.TryGetValue(tagToDispatch, out delegateToDispatch)) delegateToDispatch?.DynamicInvoke();
    }

    private void DispatchAllListenersOfDictionary<T> (Dictionary<string, T> allListeners) where T : Delegate {
        // Invokes over a copy of the values so listeners that register or unregister during
        // dispatch do not change the dictionary being iterated.
        buffer = new List<Delegate>(allListeners.Values);
        foreach (Delegate dlg in buffer) (dlg as T)?.DynamicInvoke();
    }
    #endregion

    #region Save & List

    //Handle
    public bool CheckHandleInit<T> (Handle<T> handle) where T : struct {
        // Returns false on the first call for a handle and records it, true afterwards;
        // Handle.GetValue uses the false result to subscribe its listeners once.
        if (initHandle.Contains(handle)) return true;

        initHandle.Add(handle);
        return false;
    }

    public void UnRegisterHandle<T> (Handle<T> handle) where T : struct {
        if (initHandle.Contains(handle)) initHandle.Remove(handle);
    }

    private void CleanInitHandle () {
        initHandle.Clear();
    }

    //List
    public bool CheckRandomListInit (RandomList randomList) {
        // Same first-call pattern as CheckHandleInit, but the lookup is a linear List search.
        if (initRandomList.Contains(randomList)) return true;

        initRandomList.Add(randomList);
        return false;
    }

    public void UnRegisterRandomList (RandomList randomList) {
        if (initRandomList.Contains(randomList)) initRandomList.Remove(randomList);
    }

    private void CleanInitRandomList () {
        for (int i = 0; i < initRandomList.Count; i++) {
            if (initRandomList[i] == null) continue;
            initRandomList[i].init = false;
        }

        initRandomList.Clear();
    }

    private void OnFinishUnload () {
        // After an unload, null entries are dropped from both records; the loop steps back after
        // RemoveAt so the next entry is not skipped.
        initHandle.RemoveWhere(x => x == null);
        for (int i = 0; i < initRandomList.Count; i++) {
            if (initRandomList[i] == null) {
                initRandomList.RemoveAt(i);
                i--;
                continue;
            }
        }
    }

    private void OnDestroy () {
        CleanInitHandle();
        CleanInitRandomList();
    }

    //Save & Load

    [Serializable]
    public class GlobalDataModifierSaveData : ISaveCallbackReceiver {
        /// <summary>
        /// Only the ID list is serialized; OnBeforeSave turns the references into IDs and
        /// OnAfterLoad rebuilds the references from them.
        /// </summary>
        [NonSerialized]
        public List<GlobalDataModifier> currentModifiers;

        [SerializeField]
        private List<string> save_currentModifierID;
        #region Save
        public void OnBeforeSave () {
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList<GlobalDataModifier>(typeof(GlobalDataModifier), currentModifiers, ref save_currentModifierID, true);
        }

        public void OnAfterLoad () {
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList<GlobalDataModifier>(typeof(GlobalDataModifier), save_currentModifierID, true, ref currentModifiers);
        }
        #endregion
    }
    public void FillDataToSave () {
        var saveData = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        saveData.globalDataModifierData = new GlobalDataModifierSaveData();

        // Copies the current list into the save data, then walks from the end removing
        // runtime-temporary modifiers so each RemoveAt leaves unvisited indices in place.
        MagicLinq.CopyToCustom(this.currentModifiers, ref saveData.globalDataModifierData.currentModifiers);

        for (int i = CurrentModifiers.Count - 1; i >= 0; i--)
        {
            if (saveData.globalDataModifierData.currentModifiers[i].isRuntimeTemporary) saveData.globalDataModifierData.currentModifiers.RemoveAt(i);
        }
    }

    public void ApplyLoadedData () {
        var saveData = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        // Clears both lists, permanent included, then re-adds each saved modifier through
        // AddModifier so permanent and temporary registration and listener dispatch happen again.
        this.ClearCurrentModifiers(true);

        if (saveData.globalDataModifierData != null && saveData.globalDataModifierData.currentModifiers != null) {
            for (int i = 0; i < saveData.globalDataModifierData.currentModifiers.Count; i++) {
                this.AddModifier(saveData.globalDataModifierData.currentModifiers[i]);
            }
        }
    }
    #endregion

    #region Debug
    [BoxGroup("Debug", order: 128), ValueDropdown("@GlobalDataModifierSettings.instance.modifiersList"), LabelText("Add Modifier (Debug)")]
    public GlobalDataModifier modifierToAdd;

    [BoxGroup("Debug", order: 128), LabelText("All currents modifiers"), ReadOnly, ShowInInspector] private object modifiers;

    [Button(ButtonSizes.Medium), BoxGroup("Debug"), HideIf("@UnityEngine.Application.isPlaying == false")]
    private void AddModifierDebug () {
        // Does nothing outside play mode or with no selection; the field is reset after adding so
        // each press adds once.
        if (!Application.isPlaying || modifierToAdd == null) return;

        this.AddModifier(modifierToAdd);
        modifierToAdd = null;
    }

    [Button(ButtonSizes.Medium), BoxGroup("Debug"), HideIf("@UnityEngine.Application.isPlaying == false")]
    private void ClearModifierDebug () {
        // Removes only non-permanent modifiers.
        this.ClearCurrentModifiers();
    }

    [Button(ButtonSizes.Medium), BoxGroup("Debug"), HideIf("@UnityEngine.Application.isPlaying == false")]
    private void RefreshVariableDebug () {
        // Notifies every listener without changing the lists.
        this.DispatchAllModifiersChanged();
    }
    #endregion
}
