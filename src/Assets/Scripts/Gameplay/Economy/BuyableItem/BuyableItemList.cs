/*
 * Asset that groups buyable items into named categories, with a static accessor that loads the
 * shared instance from Resources on first use.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using Magic;

public class BuyableItemList : ScriptableObject
{

    [System.Serializable]
    public class Category
    {

        private BuyableItem CustomAddFunction()
        {
            return null;
        }

        public List<BuyableItem> allItems = new List<BuyableItem>();
        public string name = "< New_Category >";
        public string description = "-";
    }

    [Space] public string buyableFolder = "Assets/GameData/BuyableItems";
    [TypeName] public string newBuyableItemType = "BuyableItem, MagicGameplay, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";

    public Category[] allCategories;



    private const string LIST_NAME = "BuyableList";
    private static BuyableItemList buyableList;

    /// <summary>
    /// Each get retries Resources.Load while no instance is held, so a missing asset yields null.
    /// The setter replaces the cached instance.
    /// </summary>
    public static BuyableItemList BuyableList
    {
        get
        {
            Load();
            return buyableList;
        }
        set
        {
            buyableList = value;
        }
    }

    private static void Load()
    {
        if (!buyableList)
        {
            buyableList = Resources.Load(LIST_NAME) as BuyableItemList;
        }
    }
}
