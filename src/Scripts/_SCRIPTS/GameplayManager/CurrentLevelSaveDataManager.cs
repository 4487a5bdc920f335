/*
 * Keeps the save state of the level in progress: its name, the first player's position and room,
 * the data of every registered SaveIdentifierHolder and custom sound parameter values. Holders
 * register per room once that room is loaded, and a holder whose level, room index and identifier
 * match a saved entry gets that entry applied at once. FillDataToSave rebuilds all of this from
 * the live scene and stores it in the current slot's levelData. ApplyLoadedData adopts the slot's
 * levelData object as the live data. A level change clears the data unless DontClearOnNextLoad was
 * set for that single change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace.General;
using Magic;
using Magic.Serialization;
using UnityEngine;

public class CurrentLevelSaveDataManager : SingletonMagic<CurrentLevelSaveDataManager>, ISaved
{
    [Serializable]
    public class CurrentLevelData : ISaveCallbackReceiver
    {
        /// <summary>
        /// Compared with PlayerData's current level on registration, so saved entries apply only in
        /// the level they came from.
        /// </summary>
        public string currentLevelName;

        public Vector3 playerPosition;

        /// <summary>
        /// Both room indices at zero count as the first room, and zero is also what FillDataToSave
        /// stores when the player has no room.
        /// </summary>
        public int playerPositionRoomIndex;

        public int playerPositionRoomLayoutIndex;

        public List<SaveIdentifierHolder.SaveIdentifierHolderData> objectInfo = new List<SaveIdentifierHolder.SaveIdentifierHolderData>();

        public List<SoundParamData> soundParams = new List<SoundParamData>();
        
        [Serializable]
        public class SoundParamData
        {
            public string param;
            public string value;
        }

        public void OnAfterLoad()
        {
            for (int i = 0; i < objectInfo.Count; i++)
            {
                objectInfo[i].OnAfterLoad();
            }
        }

        public void OnBeforeSave()
        {
            for (int i = 0; i < objectInfo.Count; i++)
            {
                objectInfo[i].OnBeforeSave();
            }
        }

        /// <summary>
        /// The lists are emptied in place, so the same list instances are kept.
        /// </summary>
        internal void Clear()
        {
            currentLevelName = "";
            playerPosition = Vector3.zero;
            playerPositionRoomIndex = 0;
            playerPositionRoomLayoutIndex = 0;
            objectInfo.Clear();
            soundParams.Clear();
        }

        public bool IsInFirstLevelRoom()
        {
            return playerPositionRoomIndex == 0 && playerPositionRoomLayoutIndex == 0;
        }
    }

    [Serializable]
    public class BasicSpawnerInfo
    {

    }

    public CurrentLevelData data = new CurrentLevelData();
    
    public Action OnFillData;

    public bool DontClearOnNextLoad { get; set; }

    /// <summary>
    /// Holders grouped by their room's runtime index; a room's key is removed once its last holder
    /// unregisters.
    /// </summary>
    Dictionary<int, List<SaveIdentifierHolder>> saveIdHolderByRoomIndex = new Dictionary<int, List<SaveIdentifierHolder>>();

    public void Start()
    {
        if (LevelManager.singleton)
        {
            // Subscription happens only if LevelManager exists by Start; otherwise level changes
            // never clear the data.
            LevelManager.singleton.onChangeLevel += OnChangeLevel;
        }
    }

    public void OnDestroy()
    {
        if (LevelManager.singleton)
        {
            LevelManager.singleton.onChangeLevel -= OnChangeLevel;
        }
    }

    private void OnChangeLevel()
    {
        if (DontClearOnNextLoad)
        {
            // The flag lasts for one change only and is reset here.
            DontClearOnNextLoad = false;
            return;
        }

        data?.Clear();
    }

    public virtual void RegisterSaveIdentifier(SaveIdentifierHolder holder)
    {
        if (saveIdHolderByRoomIndex.TryGetValue(holder.RuntimeIndexInGraph, out List<SaveIdentifierHolder> list))
        {
            list.Add(holder);
        }
        else
        {
            list = new List<SaveIdentifierHolder>();
            list.Add(holder);
            saveIdHolderByRoomIndex.Add(holder.RuntimeIndexInGraph, list);
        }
        
        // Only the first entry matching both room index and identifier is applied.
        if (data != null && data.currentLevelName == PlayerData.instance.GetCurrentLevel(0))
        {
            for (int i = 0; i < data.objectInfo.Count; i++)
            {
                if (data.objectInfo[i].runtimeIndexInGraph == holder.RuntimeIndexInGraph && data.objectInfo[i].saveIdentifier == holder.SaveIdentifier)
                {
                    holder.ApplyData(data.objectInfo[i]);
                    return;
                }
            }
        }
    }

    public virtual void UnregisterSaveIdentifier(SaveIdentifierHolder holder)
    {
        // Unknown holders are ignored, so unregistering twice is harmless.
        if (saveIdHolderByRoomIndex.TryGetValue(holder.RuntimeIndexInGraph, out List<SaveIdentifierHolder> list) && list != null && list.Contains(holder))
        {

            list.Remove(holder);
            
            if (list.Count == 0)
            {
                saveIdHolderByRoomIndex.Remove(holder.RuntimeIndexInGraph);
            }
        }
    }

    /// <summary>
    /// Unlike registration, this lookup does not check the level name; it returns null for a
    /// missing holder, no data or no match.
    /// </summary>
    public SaveIdentifierHolder.SaveIdentifierHolderData TryToGetLoadedData(SaveIdentifierHolder holder)
    {
        if (!holder || data == null)
        {
            return null;
        }
        
        for (int i = 0; i < data.objectInfo.Count; i++)
        {
            if (data.objectInfo[i].runtimeIndexInGraph == holder.RuntimeIndexInGraph && data.objectInfo[i].saveIdentifier == holder.SaveIdentifier)
            {
                return data.objectInfo[i];
            }
        }
        
        return null;
    }

    public virtual void ApplySavedSoundParams()
    {
        if (data == null || data.soundParams == null)
        {
            return;
        }
        
        for (int i = 0; i < data.soundParams.Count; i++)
        {
            GameplaySoundParamsManager.SetCustomParamValue(data.soundParams[i].param, data.soundParams[i].value);
        }
    }
    
    public virtual void ApplyLoadedData()
    {
        BasicGameplaySlotData data = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        // The slot's object itself becomes the live data, so later edits affect the slot directly;
        // it may be null until the next fill creates one.
        this.data = data.levelData;
    }

    public virtual void FillDataToSave()
    {
        BasicGameplaySlotData data = (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();
        if (this.data == null)
        {
            this.data = new CurrentLevelData();
        }
        
        // Without a first player, the previously stored position and room indices stay as they
        // were.
        if (PlayerSpawner.GetFirstPlayer())
        {
            this.data.playerPosition = PlayerSpawner.GetFirstPlayer().controller.transform.position;
            this.data.playerPositionRoomIndex = PlayerSpawner.GetFirstPlayer().roomChange.myRoom ? PlayerSpawner.GetFirstPlayer().roomChange.myRoom.runtimeIndexInGraph : 0;
            this.data.playerPositionRoomLayoutIndex = PlayerSpawner.GetFirstPlayer().roomChange.myRoom ? PlayerSpawner.GetFirstPlayer().roomChange.myRoom.runtimeLayoutIndex : 0;
        }
        
        this.data.currentLevelName = PlayerData.instance.GetCurrentLevel(0);
        // The list is rebuilt from scratch, so only holders registered now and returning non-null
        // data are saved.
        this.data.objectInfo.Clear();

        foreach (var kvp in saveIdHolderByRoomIndex)
        {
            foreach (var holder in kvp.Value)
            {
                SaveIdentifierHolder.SaveIdentifierHolderData newData = holder.FillSave();
                if (newData != null)
                {
                    this.data.objectInfo.Add(newData);
                }
            }
        }
        
        this.data.soundParams.Clear();
        // One entry is written per parameter in GameplaySoundParamsList, holding its current value
        // as a string.
        for (int i = 0; i < SingletonScriptableObject<GameplaySoundParamsList>.Instance.allCustomParams.Length; i++)
        {
            string value = GameplaySoundParamsManager.GetCustomParamValue(SingletonScriptableObject<GameplaySoundParamsList>.Instance.allCustomParams[i].paramName);
            CurrentLevelData.SoundParamData soundParamData = new CurrentLevelData.SoundParamData();
            soundParamData.param = SingletonScriptableObject<GameplaySoundParamsList>.Instance.allCustomParams[i].paramName;
            soundParamData.value = value;
            this.data.soundParams.Add(soundParamData);
        }
            
        // Writes the data object back into the current slot so the next save includes it.
        data.levelData = this.data;
    }
}
