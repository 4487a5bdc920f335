/*
 * Player data for this game: a MagicData per player that adds an item inventory to the base data,
 * plus the collectible operations. Collectibles are read and changed through the player's
 * collectible table by type index. Each gain or spend also sends a run event when a run manager
 * exists. The inventory holds item references at run time. Before a save they are turned into
 * saved IDs in save_inventory, and after a load those IDs are turned back into references.
 */
using System;
using System.Collections.Generic;
using Magic.Gameplay.GameRunEvents;
using UnityEngine;

// The game's player data: collectibles and bought items of each player, kept between scenes and saved with the slot
[Serializable]
public class MagicPlayerData : PlayerData
{
    [Serializable]
    public class MagicData : Data
    {
        /// <summary>
        /// Not serialized; save_inventory carries the inventory between save and load.
        /// </summary>
        [NonSerialized] public List<BuyableItem> inventory = new List<BuyableItem>();

        [SerializeField]
        private List<string> save_inventory = new List<string>();

        /// <summary>
        /// Resets the base fields and the inventory; save_inventory is not touched here.
        /// </summary>
        public override void Reset()
        {
            currentSeed = 0;
            timer = 0;
            currentLevel = "";
            collectibles.Init();
            controllerFlags = new List<Flag>();
            playerStatsData.Init();
            inventory = new List<BuyableItem>();
        }

        public override void OnBeforeSave()
        {
            // The base runs first, so its own fields are prepared before the inventory IDs.
            base.OnBeforeSave();
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDsFromScriptableList<BuyableItem>(
                typeof(BuyableItem), inventory, ref save_inventory);
        }

        public override void OnAfterLoad()
        {
            base.OnAfterLoad();
            SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferencesFromSavableIDList<BuyableItem>(
                typeof(BuyableItem), save_inventory, true, ref inventory);
        }
    }

    /// <summary>
    /// Each call adds the data of one more player.
    /// </summary>
    public override void CreatePlayerData()
    {
        allPlayersData.Add(new MagicData());
    }

    private CollectibleInfo.CollectibleInfoData GetCollectible(int playerIndex, int collectibleType)
    {
        // collectibleType indexes the player's collectible table, and an unknown type is not
        // guarded here.
        return GetPlayerData(playerIndex).collectibles.collectibleAndValues[collectibleType];
    }

    public override void IncrementCollectibleCount(int playerIndex, int collectibleType, int incrementValue = 1)
    {
        // The value is not clamped to maxVal here; for example, val 9 with max 10 and an increment
        // of 3 gives 12.
        GetCollectible(playerIndex, collectibleType).val += incrementValue;
        if (GameRunManager.singleton) GameRunManager.singleton.SendGameRunEvent(new CurrencyCollectedGameRunEvent(incrementValue, collectibleType));
    }

    public override void SpendCollectible(int playerIndex, int collectibleType, int spendValue)
    {
        // The value is not checked against zero here.
        GetCollectible(playerIndex, collectibleType).val -= spendValue;
        if (GameRunManager.singleton) GameRunManager.singleton.SendGameRunEvent(new SpendCurrencyGameRunEvent(spendValue, collectibleType));
    }

    public override int GetCollectibleCount(int playerIndex, int collectibleType)
    {
        return GetCollectible(playerIndex, collectibleType).val;
    }

    public override int GetCollectibleMaxCount(int playerIndex, int collectibleType)
    {
        return GetCollectible(playerIndex, collectibleType).maxVal;
    }

    public override void SetCollectibleMax(int playerIndex, int collectibleType, int maxVal)
    {
        GetCollectible(playerIndex, collectibleType).maxVal = maxVal;
    }

    /// <summary>
    /// The cast requires the player's data to have been created as a MagicData, as CreatePlayerData
    /// does.
    /// </summary>
    public override void AddNewItemInInventory(int playerIndex, BuyableItem b)
    {
        ((MagicData)GetPlayerData(playerIndex)).inventory.Add(b);
    }
}
