/*
 * Holds one save slot's gameplay state: save time, play-time counters, per-player data, end-of-run
 * challenges and the payloads of the level, modifier, flag and status managers. FillDatas has each
 * manager write its live state into the current slot before saving, and ApplyDatas has them read
 * it back after loading. OnAfterLoad and OnBeforeSave pass the serializer callbacks on to every
 * nested payload, skipping nulls. Subclasses choose how many player entries a new slot starts with
 * and their concrete type.
 */
using System;
using System.Collections.Generic;
using Magic.RoomEditor.Core;
using Sirenix.Serialization;
using UnityEngine;
using IngameUI;
using Magic;
using Magic.Serialization;
using Magic.Gameplay.GameRun.Challenges;


[Serializable]
public class BasicGameplaySlotData : BasicRoomEditorSlotData
{
    public DateTime lastSave;
    public int totalTimePlayed;
    public double totalInGameTime;

    public CurrentLevelSaveDataManager.CurrentLevelData levelData;

    public GlobalDataModifierManager.GlobalDataModifierSaveData globalDataModifierData;

    public GlobalFlagsHandler.GlobalFlagsHandlerSaveData globalFlagsHandlerData;

    public GlobalStatusManager.GlobalStatusManagerSave globalStatusManagerSave;

    public List<PlayerData.Data> datas = new List<PlayerData.Data>();

    public List<EndOfGameRunChallenge> endOfRunChallenges = new List<EndOfGameRunChallenge>();

    /// <summary>
    /// In-game time gathered since the last ApplyDatas; static, so it is shared by every slot
    /// instance.
    /// </summary>
    public static float TemporaryTotalInGameTime { get; set; }
    /// <summary>
    /// Total read from the slot at the last ApplyDatas, which FillDatas adds the temporary time
    /// onto.
    /// </summary>
    static double lastTotalInGameTime;

    public BasicGameplaySlotData()
    {
        lastSave = DateTime.Now;
        datas.Clear();
        totalInGameTime = 0.0f;
        // Virtual members are called from the base constructor, so overrides run before any
        // subclass constructor body and must not depend on state that body sets.
        for (int i = 0; i < DefaultPlayerDataCount; i++)
        {
            // The type needs a parameterless constructor and must derive from PlayerData.Data, or
            // the cast throws.
            datas.Add((PlayerData.Data)Activator.CreateInstance(PlayerDataDataType));
        }
    }

    public virtual int DefaultPlayerDataCount => 1;
    public virtual Type PlayerDataDataType => typeof(MagicPlayerData.MagicData);

    public override void ApplyDatas()
    {
        base.ApplyDatas();
        // The temporary counter restarts so that time already in totalInGameTime is not counted
        // twice at the next save.
        TemporaryTotalInGameTime = 0.0f;
        lastTotalInGameTime = totalInGameTime;
        
        // Only PlayerData and the level manager are null-checked; the other three singletons must
        // exist when this runs.
        PlayerData.instance?.ApplyLoadedData();
        GlobalDataModifierManager.singleton.ApplyLoadedData();
        CurrentLevelSaveDataManager.singleton?.ApplyLoadedData();
        GlobalFlagsHandler.singleton.ApplyLoadedData();
        GlobalStatusManager.singleton.ApplyLoadedData();
    }

    public override void FillDatas()
    {
        base.FillDatas();
        lastSave = DateTime.Now;
        // For example, 120.0 loaded plus 30.5 gathered since gives 150.5 saved.
        totalInGameTime = lastTotalInGameTime + TemporaryTotalInGameTime;
        
        PlayerData.instance?.FillDataToSave();
        GlobalDataModifierManager.singleton.FillDataToSave();
        CurrentLevelSaveDataManager.singleton?.FillDataToSave();
        GlobalFlagsHandler.singleton.FillDataToSave();
        GlobalStatusManager.singleton.FillDataToSave();
    }

    public override void OnAfterLoad()
    {
        base.OnAfterLoad();

        for (int i = 0; i < datas.Count; i++)
        {
            datas[i]?.OnAfterLoad();
        }

        for (int i = 0; i < endOfRunChallenges.Count; i++)
        {
            endOfRunChallenges[i]?.OnAfterLoad();
        }

        levelData?.OnAfterLoad();
        
        globalDataModifierData?.OnAfterLoad();
        
        globalFlagsHandlerData?.OnAfterLoad();
        
        globalStatusManagerSave?.OnAfterLoad();
    }

    public override void OnBeforeSave()
    {
        base.OnBeforeSave();

        // For slots other than the current one, only the base callback runs and nested payloads
        // are left untouched.
        if (!IsCurrentSlotSave)
        {
            return;
        }
        
        for (int i = 0; i < datas.Count; i++)
        {
            datas[i]?.OnBeforeSave();
        }

        for (int i = 0; i < endOfRunChallenges.Count; i++)
        {
            endOfRunChallenges[i]?.OnBeforeSave();
        }

        levelData?.OnBeforeSave();        
        globalDataModifierData?.OnBeforeSave();
        globalFlagsHandlerData?.OnBeforeSave();
        globalStatusManagerSave?.OnBeforeSave();
    }
}
