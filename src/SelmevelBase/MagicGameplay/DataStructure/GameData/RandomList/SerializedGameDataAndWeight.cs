/*
 * Generic weighted leaf for any SerializedGameData type T. It copies the item in its copy
 * constructor, matches searches by the item's name, and appends the item during scriptable-object
 * collection.
 */
using System;
using System.Collections.Generic;

[Serializable]
public abstract class SerializedGameDataAndWeight<T> : ObjectAndWeight where T : SerializedGameData
{
    public T item;

    public SerializedGameDataAndWeight(){}
    public SerializedGameDataAndWeight(SerializedGameDataAndWeight<T> toCopy) : base(toCopy)
    {
        item = toCopy.item;
    }
    public override bool IsMatch(string searchString)
    {
        string[] strings = searchString.Split(' ');
        foreach (string s in strings)
        {
            // Each space-separated term must appear in the name, ignoring case. A null item
            // matches any search.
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
