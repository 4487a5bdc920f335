/*
 * Singleton store of flag lists in four scopes: global, camera, managers, and per controller
 * category keyed by string. Add and remove methods edit one scope, matching removals by UniqueID,
 * then refresh only that scope's consumers. Global changes reach every controller plus the camera
 * and managers; camera changes reach the main camera alone; manager changes reach the registered
 * managers; a category change reaches only the controllers registered under that category.
 * ActionFromTrigger and CheckFlag pick the scope from a GlobalFlagType value. Saving goes through
 * the nested save-data class, which turns flag references into savable IDs and back, and
 * ApplyLoadedData adopts the loaded lists and refreshes everything.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlobalFlagsHandler : SingletonMagic<GlobalFlagsHandler>, IGroupFlagable, ISaved
{
    /// <summary>
    /// Selects which list ActionFromTrigger and CheckFlag work on; All, and ControllerType with an
    /// empty or "None" category, both act on the global list.
    /// </summary>
    public enum GlobalFlagType
    {
        ControllerType,
        Manager,
        Camera,
        All
    }

    [System.Serializable]
    public class GlobalFlagsHandlerSaveData : ISaveCallbackReceiver
    {
        [NonSerialized] public List<Flag> globalFlags = new List<Flag>();
        [NonSerialized] public List<Flag> cameraFlags = new List<Flag>(); 
        [NonSerialized] public List<Flag> managersFlags = new List<Flag>();
        [NonSerialized] public Dictionary<string, List<Flag>> perControllerTypeGlobalFlags = new Dictionary<string, List<Flag>>();
        [SerializeField]
        List<string> save_globalFlags;
        [SerializeField]
        List<string> save_cameraFlags;
        [SerializeField]
        List<string> save_managersFlags;
        [SerializeField]
        List<(string, List<string>)> save_currentModifierID;
        public void OnBeforeSave()
        {
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList(typeof(Flag), globalFlags, ref save_globalFlags);
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList(typeof(Flag), cameraFlags, ref save_cameraFlags);
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList(typeof(Flag), managersFlags, ref save_managersFlags);
            // Rebuilt from scratch on each save, so categories no longer in the dictionary leave
            // no stale pairs behind.
            save_currentModifierID = new();
            foreach (var item in perControllerTypeGlobalFlags)
            {
                List<string> saveIDs = new List<string>();
                SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList(typeof(Flag), item.Value, ref saveIDs);
                save_currentModifierID.Add((item.Key, saveIDs));
            }
        }

        public void OnAfterLoad()
        {
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList(typeof(Flag), save_globalFlags, true, ref globalFlags);
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList(typeof(Flag), save_cameraFlags, true, ref cameraFlags);
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList(typeof(Flag), save_managersFlags, true, ref managersFlags);
            // Replaced rather than merged, so after load the keys are exactly the saved
            // categories.
            perControllerTypeGlobalFlags = new();
            foreach (var item in save_currentModifierID)
            {
                string typePublishing = item.Item1;
                List<string> saveIDs = item.Item2;
                List<Flag> scriptableReferences = new List<Flag>();
                SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList(typeof(Flag), saveIDs, true, ref scriptableReferences);
                perControllerTypeGlobalFlags.Add(typePublishing, scriptableReferences);
            }
        }
    }

    public List<Flag> globalFlags = new List<Flag>();
    public List<Flag> cameraFlags = new List<Flag>();
    public List<Flag> managersFlags = new List<Flag>();
    /// <summary>
    /// Keyed by controller category string. Only keys already present can take flags, because every
    /// per-category add and remove goes through TryGetValue and does nothing for an unknown key.
    /// </summary>
    private Dictionary<string, List<Flag>> perControllerTypeGlobalFlags = new Dictionary<string, List<Flag>>();

    /// <summary>
    /// Scratch out target for TryGetValue; per-category edits write it back into the dictionary and
    /// then set it to null.
    /// </summary>
    List<Flag> buffer = new List<Flag>();
    /// <summary>
    /// Out target for the controllersByType lookup, so each TryGetValue replaces this instance with
    /// the looked-up list, or with the default when the category has none.
    /// </summary>
    CheapList<MagicCustomController> buffer2 = new CheapList<MagicCustomController>(30);

    public void FillDataToSave()
    {
        // Hands the live lists to a new save-data object by reference, so OnBeforeSave reads the
        // handler's current contents without a copy step here.
        BasicGameplaySlotData slotData = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        slotData.globalFlagsHandlerData = new GlobalFlagsHandlerSaveData();
        slotData.globalFlagsHandlerData.globalFlags = globalFlags;
        slotData.globalFlagsHandlerData.cameraFlags = cameraFlags;
        slotData.globalFlagsHandlerData.managersFlags = managersFlags;
        slotData.globalFlagsHandlerData.perControllerTypeGlobalFlags = perControllerTypeGlobalFlags;
    }
    public void ApplyLoadedData()
    {
        BasicGameplaySlotData slotData = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        // No handler data in this slot: the in-memory flags are kept and nothing is refreshed.
        if (slotData.globalFlagsHandlerData == null)
        {
            return;
        }
        // Adopts the loaded list objects directly, then refreshes every consumer so controllers,
        // camera and managers pick up the restored state.
        globalFlags = slotData.globalFlagsHandlerData.globalFlags;
        cameraFlags = slotData.globalFlagsHandlerData.cameraFlags;
        managersFlags = slotData.globalFlagsHandlerData.managersFlags;
        perControllerTypeGlobalFlags = slotData.globalFlagsHandlerData.perControllerTypeGlobalFlags;
        RefreshAll();
    }
    public void Start()
    {
        // Seeds an empty list for each registered category, replacing any list already stored
        // under that key; seeding is skipped when RegisterControllerCatList evaluates false.
        if (RegisterControllerCategoryList.RegisterControllerCatList)
        {
            for (int i = 0; i < RegisterControllerCategoryList.RegisterControllerCatList.allCategories.Count; i++)
            {
                perControllerTypeGlobalFlags[RegisterControllerCategoryList.RegisterControllerCatList.allCategories[i]] = new List<Flag>();
            }
        }
        RefreshAll();
    }

    /// <summary>
    /// Strips every flag marked resetable from all four scopes of the singleton. Matches are
    /// collected first and removed afterwards, so no list is edited while it is being scanned.
    /// </summary>
    public static void ResetGlobalFlags()
    {
        List<Flag> toRemoveFlags = new List<Flag>();
        //Global
        for (int i = 0; i < SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags.Count; i++)
        {
            // Null global entries are pruned in place; i-- keeps the scan on the element that
            // shifted into slot i.
            if (SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags[i] == null)
            {
                SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags.RemoveAt(i);
                i--;
                continue;
            }
            if (SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags[i].resetable)
                toRemoveFlags.Add(SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags[i]);
        }
        // Each removal call refreshes only its own scope's consumers.
        SingletonMagic<GlobalFlagsHandler>.singleton.RemoveFlags(toRemoveFlags);
        toRemoveFlags.Clear();
        //Camera
        for (int i = 0; i < SingletonMagic<GlobalFlagsHandler>.singleton.cameraFlags.Count; i++)
        {
            if (SingletonMagic<GlobalFlagsHandler>.singleton.cameraFlags[i].resetable)
                toRemoveFlags.Add(SingletonMagic<GlobalFlagsHandler>.singleton.cameraFlags[i]);
        }
        SingletonMagic<GlobalFlagsHandler>.singleton.RemoveFlagsCamera(toRemoveFlags);
        toRemoveFlags.Clear();
        //Managers
        for (int i = 0; i < SingletonMagic<GlobalFlagsHandler>.singleton.managersFlags.Count; i++)
        {
            if (SingletonMagic<GlobalFlagsHandler>.singleton.managersFlags[i].resetable)
                toRemoveFlags.Add(SingletonMagic<GlobalFlagsHandler>.singleton.managersFlags[i]);
        }
        SingletonMagic<GlobalFlagsHandler>.singleton.RemoveFlagsManagers(toRemoveFlags);
        toRemoveFlags.Clear();
        //Per Controller Types
        List<(string, Flag)> toRemoveFlagsWithType = new List<(string, Flag)>();

        foreach (var item in SingletonMagic<GlobalFlagsHandler>.singleton.perControllerTypeGlobalFlags)
        {
            for (int i = 0; i < item.Value.Count; i++)
            {
                if (item.Value[i].resetable)
                {
                    toRemoveFlagsWithType.Add((item.Key, item.Value[i]));
                    toRemoveFlags.Add(item.Value[i]);
                }
            }
        }
        for (int i = 0; i < toRemoveFlagsWithType.Count; i++)
            SingletonMagic<GlobalFlagsHandler>.singleton.RemoveFlagForControllerType(toRemoveFlagsWithType[i].Item2, toRemoveFlagsWithType[i].Item1);
        SingletonMagic<GlobalFlagsHandler>.singleton.RemoveFlagsManagers(toRemoveFlags);
        // Final full refresh so every consumer sees the combined result.
        SingletonMagic<GlobalFlagsHandler>.singleton.RefreshAll();
    }
    /// <summary>
    /// Pushes current flags to every controller in MagicCustomController.allControllers, then to
    /// the main camera, then to the managers. GetNext advances the i/j cursor and returns false
    /// once all controllers have been visited.
    /// </summary>
    private void RefreshAll()
    {
        int i = 0;
        int j = 0;
        MagicCustomController controller = default;
        while (MagicCustomController.allControllers.GetNext(ref i, ref j, ref controller))
        {
            controller.RefreshAllBehaviorFlags();
        }
        RefreshCamera();
        RefreshManagers();
        RefreshGlobalAndManagerFlags();
    }
    private void RefreshCamera()
    {
        MainCamera.Cam.RefreshFlags();
    }
    private void RefreshManagers()
    {
        // The combined list is rebuilt before the managers refresh, so they read the current
        // global and manager flags.
        RefreshGlobalAndManagerFlags();
        for (int i = 0; i < FlagCategoryList.FlagCatList.managersToRefresh.Count; i++)
        {
            FlagCategoryList.FlagCatList.managersToRefresh[i].RefreshGlobalFlags();
        }
    }
    void RefreshGlobalAndManagerFlags()
    {
        // Order of the combined list is manager flags first, then global flags. Example:
        // managersFlags [M1] and globalFlags [G1, G2] give [M1, G1, G2].
        FlagCategoryList.FlagCatList.GlobalAndManagerFlags.Clear();
        FlagCategoryList.FlagCatList.GlobalAndManagerFlags.AddRange(managersFlags);
        FlagCategoryList.FlagCatList.GlobalAndManagerFlags.AddRange(globalFlags);
    }
    private void RefreshFlagForControllerType(string type)
    {
        // Only controllers registered under this category are refreshed; an unknown category
        // refreshes nothing.
        if (SingletonMagic<RegisterControllerHandler>.singletonNoGet.controllersByType.TryGetValue(type, out buffer2))
        {
            int i = 0;
            int j = 0;
            MagicCustomController controller = default;
            while (buffer2.GetNext(ref i, ref j, ref controller))
            {
                controller.RefreshAllBehaviorFlags();
            }
        }
    }
    /// <summary>
    /// Removes every global entry whose UniqueID matches any given flag, so all duplicates of one
    /// ID go. Example: with globalFlags [A, B, C] and flags [B], B is removed at i = 1 and the list
    /// becomes [A, C]; i-- then makes the next pass test C at index 1.
    /// </summary>
    public void RemoveFlags(List<Flag> flags)
    {
        globalFlags = MagicUtility.RemoveNull(globalFlags);
        flags = MagicUtility.RemoveNull(flags);
        for (int i = 0; i < globalFlags.Count; i++)
        {
            for (int j = 0; j < flags.Count; j++)
            {
                if (globalFlags[i].UniqueID == flags[j].UniqueID)
                {
                    globalFlags.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
        // Global flags feed controllers, camera and managers, so the whole set is refreshed.
        RefreshAll();
    }
    public void RemoveFlagsCamera(List<Flag> flags)
    {
        cameraFlags = MagicUtility.RemoveNull(cameraFlags);
        flags = MagicUtility.RemoveNull(flags);
        for (int i = 0; i < cameraFlags.Count; i++)
        {
            for (int j = 0; j < flags.Count; j++)
            {
                if (cameraFlags[i].UniqueID == flags[j].UniqueID)
                {
                    cameraFlags.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
        // Camera flags only affect the main camera, so only it is refreshed.
        RefreshCamera();
    }
    public void RemoveFlagsManagers(List<Flag> flags)
    {
        managersFlags = MagicUtility.RemoveNull(managersFlags);
        flags = MagicUtility.RemoveNull(flags);
        for (int i = 0; i < managersFlags.Count; i++)
        {
            for (int j = 0; j < flags.Count; j++)
            {
                if (managersFlags[i].UniqueID == flags[j].UniqueID)
                {
                    managersFlags.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
        // Rebuilds the combined global-and-manager list and notifies each registered manager.
        RefreshManagers();
    }
    /// <summary>
    /// Same UniqueID matching, applied to one category's list; an unknown category is ignored and
    /// nothing is refreshed.
    /// </summary>
    public void RemoveFlagsForControllerType(List<Flag> flags, string type)
    {
        flags = MagicUtility.RemoveNull(flags);
        if (perControllerTypeGlobalFlags.TryGetValue(type, out buffer))
        {
            MagicUtility.RemoveNull(buffer);
            for (int i = 0; i < buffer.Count; i++)
            {
                for (int j = 0; j < flags.Count; j++)
                {
                    if (buffer[i].UniqueID == flags[j].UniqueID)
                    {
                        buffer.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
            // Writes the edited list back under its key, then clears the scratch field so it stops
            // pointing at that list.
            perControllerTypeGlobalFlags[type] = buffer;
            RefreshFlagForControllerType(type);
        }
        buffer = null;
    }
    /// <summary>
    /// Removes only the first global entry with this UniqueID, because the loop breaks after one
    /// removal; a null flag does nothing.
    /// </summary>
    public void RemoveFlag(Flag flag)
    {
        if (flag)
        {
            globalFlags = MagicUtility.RemoveNull(globalFlags);
            for (int j = 0; j < globalFlags.Count; j++)
            {
                if (globalFlags[j].UniqueID == flag.UniqueID)
                {
                    globalFlags.RemoveAt(j);
                    j--;
                    break;
                }
            }
            RefreshAll();
        }
    }
    /// <summary>
    /// Single-flag version for one category: removes the first entry that matches by UniqueID and
    /// refreshes that category's controllers.
    /// </summary>
    public void RemoveFlagForControllerType(Flag flag, string type)
    {
        if (!flag)
        {
            return;
        }
        if (perControllerTypeGlobalFlags.TryGetValue(type, out buffer))
        {
            MagicUtility.RemoveNull(buffer);
            for (int j = 0; j < buffer.Count; j++)
            {
                if (buffer[j].UniqueID == flag.UniqueID)
                {
                    buffer.RemoveAt(j);
                    j--;
                    break;
                }
            }
            perControllerTypeGlobalFlags[type] = buffer;
            RefreshFlagForControllerType(type);
        }
        buffer = null;
    }
    public void AddFlags(List<Flag> flags)
    {
        globalFlags = MagicUtility.RemoveNull(globalFlags);
        flags = MagicUtility.RemoveNull(flags);
        for (int i = 0; i < flags.Count; i++)
        {
            // Each non-null flag inserts itself through its own AddToList, which receives the list
            // by ref and so may replace the list object.
            flags[i].AddToList(ref globalFlags);
        }
        RefreshAll();
    }
    public void AddFlagsCamera(List<Flag> flags)
    {
        cameraFlags = MagicUtility.RemoveNull(cameraFlags);
        flags = MagicUtility.RemoveNull(flags);
        for (int i = 0; i < flags.Count; i++)
        {
            flags[i].AddToList(ref cameraFlags);
        }
        RefreshCamera();
    }
    public void AddFlagsManager(List<Flag> flags)
    {
        managersFlags = MagicUtility.RemoveNull(managersFlags);
        flags = MagicUtility.RemoveNull(flags);
        for (int i = 0; i < flags.Count; i++)
        {
            flags[i].AddToList(ref managersFlags);
        }
        RefreshManagers();
    }
    /// <summary>
    /// Adds to one category's list; for an unknown category the flags are not stored anywhere and
    /// nothing is refreshed.
    /// </summary>
    public void AddFlagsToControllerType(List<Flag> flags, string type)
    {
        flags = MagicUtility.RemoveNull(flags);
        if (perControllerTypeGlobalFlags.TryGetValue(type, out buffer))
        {
            MagicUtility.RemoveNull(buffer);
            for (int i = 0; i < flags.Count; i++)
            {
                flags[i].AddToList(ref buffer);
            }
            perControllerTypeGlobalFlags[type] = buffer;
            RefreshFlagForControllerType(type);
        }
        buffer = null;
    }
    public void AddFlag(Flag flag)
    {
        if (flag)
        {
            globalFlags = MagicUtility.RemoveNull(globalFlags);
            flag.AddToList(ref globalFlags);
            RefreshAll();
        }
    }
    public void AddFlagToControllerType(Flag flag, string type)
    {
        if (!flag)
        {
            return;
        }
        if (perControllerTypeGlobalFlags.TryGetValue(type, out buffer))
        {
            MagicUtility.RemoveNull(buffer);
            flag.AddToList(ref buffer);
            perControllerTypeGlobalFlags[type] = buffer;
            RefreshFlagForControllerType(type);
        }
        buffer = null;
    }
    /// <summary>
    /// Dispatches a trigger's add or remove request to the scope chosen by type. Within
    /// ControllerType, an empty or "None" category falls back to the global list; All and any
    /// unlisted value also go to the global list.
    /// </summary>
    public void ActionFromTrigger(List<Flag> flags, bool remove, GlobalFlagType type, string controllerType = "")
    {
        switch (type)
        {
            case GlobalFlagType.ControllerType:
                if (controllerType == "None" || controllerType == "")
                {
                    if (remove)
                        RemoveFlags(flags);
                    else
                        AddFlags(flags);
                }
                else
                {
                    if (remove)
                        RemoveFlagsForControllerType(flags, controllerType);
                    else
                        AddFlagsToControllerType(flags, controllerType);
                }
                break;
            case GlobalFlagType.Manager:
                if (remove)
                    RemoveFlagsManagers(flags);
                else
                    AddFlagsManager(flags);
                break;
            case GlobalFlagType.Camera:
                if (remove)
                    RemoveFlagsCamera(flags);
                else
                    AddFlagsCamera(flags);
                break;
            case GlobalFlagType.All:
            default:
                if (remove)
                    RemoveFlags(flags);
                else
                    AddFlags(flags);
                break;
        }
    }
    /// <summary>
    /// Appends the category's flags into the caller's list through AddRangeUniqueList; an unknown
    /// category leaves ToAddIn untouched.
    /// </summary>
    public void AddFlagsFromControllerType(string type, List<Flag> ToAddIn)
    {
        List<Flag> flags = null;
        if (perControllerTypeGlobalFlags.TryGetValue(type, out flags))
        {
            ToAddIn.AddRangeUniqueList(flags);
        }
    }
    /// <summary>
    /// Tests membership with List.Contains on the chosen scope, not with the UniqueID comparison
    /// the removals use. A ControllerType query for an unknown category falls through to false.
    /// </summary>
    public bool CheckFlag(Flag flag, GlobalFlagType type, string controllerType = "")
    {
        switch (type)
        {
            case GlobalFlagType.ControllerType:
                if (controllerType == "None" || controllerType == "")
                {
                    return globalFlags.Contains(flag);
                }
                else if (perControllerTypeGlobalFlags.TryGetValue(controllerType, out buffer))
                {
                    return buffer.Contains(flag);
                }
                break;
            case GlobalFlagType.Manager:
                return managersFlags.Contains(flag);
            case GlobalFlagType.Camera:
                return cameraFlags.Contains(flag);
            case GlobalFlagType.All:
                return globalFlags.Contains(flag);
            default:
                return false;
        }
        return false;
    }
}
