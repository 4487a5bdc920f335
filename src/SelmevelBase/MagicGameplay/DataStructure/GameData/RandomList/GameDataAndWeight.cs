/*
 * Generic weighted leaf for any GameData type T. The copy constructor carries the item across, a
 * search needs every space-separated term in the item's name, and collection appends the item.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;

[Serializable]
public abstract class GameDataAndWeight<T> : ObjectAndWeight where T : GameData
{
    public T item;

    public GameDataAndWeight(){}
    public GameDataAndWeight(GameDataAndWeight<T> toCopy) : base(toCopy)
    {
        item = toCopy.item;
    }
    public override bool IsMatch(string searchString)
    {
        string[] strings = searchString.Split(' ');
        foreach (string s in strings)
        {
            // A single missing term rejects the item, ignoring case. A null item matches any
            // search.
            if(item != null && item.name.IndexOf(s, System.StringComparison.CurrentCultureIgnoreCase) < 0)
                return false;
        }
        return true;
    }

    public override void FillAllAssetsAsScriptable(ref List<UnityEngine.ScriptableObject> allGameData)
    {
        allGameData.Add(item);
    }
}
