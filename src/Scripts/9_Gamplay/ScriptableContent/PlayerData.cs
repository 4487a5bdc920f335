/*
 * Keeps one Data entry per player index, created on demand through the abstract CreatePlayerData,
 * and moves it between the spawned player and the save slot. SavePlayerFlags copies a spawned
 * player's active flags, life ratio and max life into its entry. FillDataToSave does that for
 * every entry and puts the entries into the current BasicGameplaySlotData, while ApplyLoadedData
 * resets everything and installs the slot's entries by index. ApplySavedPlayerFlag pushes an
 * entry's flags and life back onto the spawned player, and subclasses handle collectible
 * bookkeeping.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic.Helpers;
using UnityEngine;


/// <summary>
/// PlayerData will handle data that can be saved or not saved between each scenes
/// </summary>
/// <remarks>
/// 
/// Important : a lot of overdesigned code ! It was an old script initiated to handle multiple player at once but we no longer need it.
/// We may use it later for cross buying behaviours
/// 
/// </remarks>
[System.Serializable]
public abstract class PlayerData : ISaved
{

    /// <summary>
    /// Indexed by player index and grown through CreatePlayerData.
    /// </summary>
    protected List<Data> allPlayersData = new List<Data>();
    /// <summary>
    /// Static handle that FillDataToSave reads entries through, rather than through this object.
    /// </summary>
    public static PlayerData instance;
    
    /// <summary>
    /// Per-entry collectible counters, one slot per type, in the order of CollectibleTypesList.all.
    /// </summary>
    [Serializable]
    public class CollectibleInfo
    {
        [Serializable]
        public class CollectibleInfoData
        {
            public int val=0;
            public int maxVal=0;
        }

        public CollectibleInfoData[] collectibleAndValues;

        public void Init()
        {
            // Any exception is swallowed, which can leave collectibleAndValues null or with
            // trailing null slots.
            try
            {
                collectibleAndValues = new CollectibleInfoData[SingletonSerializedScriptableObject<CollectibleTypesList>.Instance.all.Count];

                for (var i = 0; i < SingletonSerializedScriptableObject<CollectibleTypesList>.Instance.all.Count; i++)
                {
                    collectibleAndValues[i] = new CollectibleInfoData();
                }
            }
            catch
            {
                
            }


        }
        
    }
    
    [Serializable]
    public class PlayerStatsData
    {
        public float currentLife;
        public float currentLifeRatio;
        public float currentMaxLife;


        public void Init()
        {
            // Full ratio and zero max life, so ApplySavedPlayerFlag leaves the player's life
            // untouched after a reinit.
            currentLifeRatio = 1;
            currentMaxLife = 0;
            currentLife = 0;
        }
    }

    [Serializable]
    public abstract class Data : ISaveCallbackReceiver
    {
        /// <summary>
        /// Refreshed from LevelManager on every save.
        /// </summary>
        public int currentSeed = 0;
        public float timer;
        public abstract void Reset();
        /// <summary>
        /// Field initializers run before this body, so collectibles already exists when Init is
        /// called.
        /// </summary>
        public Data()
        {
            collectibles.Init();
            
        }

        public CollectibleInfo collectibles = new CollectibleInfo();

        /// <summary>
        /// Not serialized; its content is saved as IDs in save_controllerFlags.
        /// </summary>
        [NonSerialized] public List<Flag> controllerFlags = new List<Flag>();

        public PlayerStatsData playerStatsData = new PlayerStatsData();

        
        public string currentLevel = "";
        
        //saved vars
        [SerializeField]
        private List<string> save_controllerFlags = new List<string>();
        

        
        
        public virtual void OnBeforeSave()
        {

            // Runs before serialization: stores the seed and converts controllerFlags into savable
            // IDs in save_controllerFlags.
            this.currentSeed = LevelManager.singleton.GetCurrentLevelSeed();
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList<Flag>(
                typeof(Flag), controllerFlags, ref save_controllerFlags);

        }

        public virtual void OnAfterLoad()
        {

            // Existing flags are cleared so the list is rebuilt from the saved IDs alone.
            if(controllerFlags!=null)
                controllerFlags.Clear();
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList<Flag>(
                typeof(Flag), save_controllerFlags, true, ref controllerFlags);
        }
        
        

    }







    
    public int GetPlayerDataCount()
    {
        // A null list counts as zero.
        if (allPlayersData == null)
        {
            return 0;
        }

        return allPlayersData.Count;
    }

    /// <summary>
    /// Tries the list, then one LoadPlayerData, then one CreatePlayerData. It returns null for a
    /// negative index or when the index is still out of range. Example: an empty list and index 2
    /// end in null even if one entry gets created.
    /// </summary>
    public Data GetPlayerData(int index = 0)
    {
        if (index >= 0)
        {
            if (index < allPlayersData.Count)
            {
                return allPlayersData[index];
            }
            else
            {
                LoadPlayerData();

                if (index < allPlayersData.Count)
                {
                    return allPlayersData[index];
                }
                else
                {
                    CreatePlayerData();

                    if (index < allPlayersData.Count)
                    {
                        return allPlayersData[index];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Assigns in place when the index is in range; otherwise it calls CreatePlayerData until the
    /// list reaches the index, and any gap entries stay as created. A negative index does nothing.
    /// </summary>
    public void SetPlayerData(int index, Data newData)
    {
        if (index >= 0)
        {
            if (index < allPlayersData.Count)
            {
                allPlayersData[index] = newData;
            }
            else
            {
                // The loop ends only once CreatePlayerData calls have made the list longer than
                // index.
                while (index >= allPlayersData.Count)
                {
                    CreatePlayerData();

                    if (index < allPlayersData.Count)
                    {
                        allPlayersData[index] = newData;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Implementations are expected to append an entry to allPlayersData; GetPlayerData and
    /// SetPlayerData both depend on that.
    /// </summary>
    public abstract void CreatePlayerData();

    /// <summary>
    /// Does nothing by default; GetPlayerData calls it before creating a missing entry.
    /// </summary>
    public virtual void LoadPlayerData()
    {
    }


    public void SavePlayerData()
    {
    }



    public virtual void ResetPlayerData(int index)
    {
        // Resets one entry, then clears modifiers and all global flags; ReinitPlayerFlags then
        // runs on player 0 whatever index was passed.
        Data d = GetPlayerData(index);

        d?.Reset();


        //we clear the modifier
        SingletonMagic<GlobalDataModifierManager>.singleton.ClearCurrentModifiers();


        //to clear all global flags
        GlobalFlagsHandler.ResetGlobalFlags();
        ReinitPlayerFlags();



    }
    
    public virtual void ResetAllPlayerData(bool fullReset=false)
    {
        // Each step has its own try, so one failure is logged and the remaining steps still run.
        try
        {
            // fullReset reaches only the modifier clear.
            SingletonMagic<GlobalDataModifierManager>.singleton.ClearCurrentModifiers(fullReset);
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("ResetAllPlayerData error : ClearCurrentModifiers ");
            MagicDebug.DebugLogException(e);
        }
        
        for (int i = 0; i < allPlayersData.Count; i++)
        {
            
            

            try
            {
                allPlayersData[i].Reset();
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogError("ResetAllPlayerData error : allPlayersData " + i+"     "+e.Message);
                MagicDebug.DebugLogException(e);
            }

        }

        
        try
        {
            GlobalFlagsHandler.ResetGlobalFlags();
           
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("ResetAllPlayerData error : ResetGlobalFlags   ");
            MagicDebug.DebugLogException(e);
        }


        try
        {
            // Called without an index, so only player 0's flags, stats and collectible counts are
            // reinitialized.
            ReinitPlayerFlags();
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("ResetAllPlayerData error : ReinitPlayerFlags   ");
            MagicDebug.DebugLogException(e);
        }

    }

    
    
    public bool HasEnoughCollectible(int playerIndex, int collectibleType, int quantity)
    {
        // Inclusive: holding 3 with a quantity of 3 returns true.
        return GetCollectibleCount(playerIndex, collectibleType) >= quantity;


    }


    public abstract void IncrementCollectibleCount(int playerIndex, int collectibleType, int incrementValue = 1);

    public abstract void SpendCollectible(int playerIndex, int collectibleType, int spendValue);

    public abstract int GetCollectibleCount(int playerIndex, int collectibleType);

    public abstract int GetCollectibleMaxCount(int playerIndex, int collectibleType);

    public abstract void SetCollectibleMax(int playerIndex, int collectibleType, int maxVal);

    public abstract void AddNewItemInInventory(int playerIndex, BuyableItem b);

    
    /// flags
    /// 

    public virtual void SavePlayerFlags(int playerIndex = 0)
    {
        Data d;

        // Flags are cleared before the player lookup, so an index with no spawned player ends with
        // an empty flag list and unchanged stats. currentLife is not written here.
        d = GetPlayerData(playerIndex);

        if (d.controllerFlags == null)
        {
            d.controllerFlags = new List<Flag>();
        }
        d.controllerFlags.Clear();

        if (PlayerSpawner.SpawnedPlayers.Count <= playerIndex)
            return;
        
        UserControllableSimple player =  PlayerSpawner.SpawnedPlayers[playerIndex];

        if (player)
        {
            d.controllerFlags.AddRange(player.controller.CurrentActiveFlags);
            d.playerStatsData.currentLifeRatio = player.healthManager.LifeRatio;
            // Example: a max of 120 that includes +15 from level-end modifiers saves 105.
            d.playerStatsData.currentMaxLife = player.healthManager.CurrentMaxLifeNoTemporary -HealthGivenByModifiers();
        }


    }
    
    //to remove unwanted life max increment 
    public float HealthGivenByModifiers()
    {
        //when levelend is called, these modifiers are removed but we must count their content in the maxlife
        float sum = 0;
        // Only Addition operations on that exact variable path are summed. Example: level-end
        // modifiers adding 10 and 5 to max life give 15.
        foreach (GlobalDataModifier modifier in SingletonMagic<GlobalDataModifierManager>.singleton.CurrentModifiers)
        {
            if (modifier.removeModifierOnLevelEnd)
            {
                foreach (var v in modifier.modifiers)
                {
                    //if the modifier is about max life, we want to remove it, but we save the value to substract it from maxlife
                    if (v.touchedVariable == "GenericHealthManagerData/Max Life" && v.floatVariable.operation ==  GlobalDataModifier.NumericOperation.Addition)
                    {
                        sum += v.floatVariable.value;
                    }
                
                }
            }

        }

        return sum;
    }

    public virtual void ReinitPlayerFlags(int playerIndex = 0)
    {

        Data d;

        // Clears flags, resets stats through Init and zeroes every collectible count while keeping
        // each maxVal.
        d = GetPlayerData(playerIndex);

        if (d.controllerFlags != null)
        {
            d.controllerFlags.Clear();
        }

        if (d.playerStatsData != null)
        {
            d.playerStatsData.Init();

        }


        foreach (var c in d.collectibles.collectibleAndValues)
        {
            c.val = 0;
        }

    }

    public virtual void ApplySavedPlayerFlag(int playerIndex = 0)
    {
        // Everything is inside one try, so a missing spawned player or entry is logged and nothing
        // after the failing step is applied.
        try
        {

            Data d = GetPlayerData(playerIndex);

            UserControllableSimple player = PlayerSpawner.SpawnedPlayers[playerIndex];

            if (d.controllerFlags == null)
            {
                d.controllerFlags = new List<Flag>();
            }

            player.controller.AddFlags(d.controllerFlags);


            // A max life of 0 leaves life as it is. Otherwise a non-zero absolute life is used,
            // else the ratio. Example: life 0, ratio 0.5 and max 100 restore by ratio.
            if (d.playerStatsData.currentMaxLife !=0)
            {

                if (d.playerStatsData.currentLife !=0)
                {
                    player.healthManager.InitLife(d.playerStatsData.currentLife, d.playerStatsData.currentMaxLife);
                }
                else
                {
                    player.healthManager.InitLifeWithRatio(d.playerStatsData.currentLifeRatio, d.playerStatsData.currentMaxLife);

                }
            }




        }

        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }







    public virtual void FillDataToSave()
    {

        BasicGameplaySlotData dataGameplay = ((SaveManager.GetAllSavedData() as MultiSlotSavedData))
            .GetCurrentSlotData<BasicGameplaySlotData>();

        // The slot's list is cleared and then refilled, so it ends with one reference per entry.
        dataGameplay.datas.Clear();


        // Goes through the static instance, not this object.
        for (int i = 0; i < instance.GetPlayerDataCount(); i++)
        {
            SavePlayerFlags(i);

            // Adds the Data object itself, so later changes to the entry are also seen through the
            // slot's list.
            dataGameplay.datas.Add(instance.GetPlayerData(i));
        }
    }

    /// <summary>
    /// Reapply the loaded data 
    /// </summary>
    public virtual void ApplyLoadedData()
    {
        //we initialize bystats
        BasicGameplaySlotData dataGameplay = ((SaveManager.GetAllSavedData() as MultiSlotSavedData))
            .GetCurrentSlotData<BasicGameplaySlotData>();

        // Existing entries, modifiers and global flags are reset first, then each loaded entry
        // replaces the one at its index. Entries beyond the loaded count are kept after their
        // reset.
        ResetAllPlayerData();
        for (int i = 0; i < dataGameplay.datas.Count; i++)
        {
            SetPlayerData(i, dataGameplay.datas[i]);

        }
    }
    
    public virtual void SetCurrentLevel(string levelName, int playerIndex = 0)
    {
        Data d = GetPlayerData(playerIndex);

        // Ignored when no entry can be obtained.
        if (d != null)
        {
            d.currentLevel = levelName;
        }
    }

    
    public virtual string GetCurrentLevel(int playerIndex = 0)
    {
        Data d = GetPlayerData(playerIndex);

        // Returns an empty string when no entry exists or can be created.
        if (d == null)
            return "";

        return d.currentLevel;
    }


    /// <summary>
    /// timer for rundata
    /// </summary>
    /// <param name="playerIndex"></param>
    /// <returns></returns>
    public float GetCurrentRunTime(int playerIndex =0)
    {
        // The timer lives on the entry, so it goes into the save slot along with it.
        return GetPlayerData(playerIndex).timer;
    }

    public void SaveRunTimer(float time, int playerIndex = 0)
    {
        GetPlayerData(playerIndex).timer = time;
    }
}
