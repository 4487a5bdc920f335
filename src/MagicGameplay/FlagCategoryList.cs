using System.Collections.Generic;
using UnityEngine;

// A manager told when the global or manager flags change
public interface IGlobalFlagsListener
{
    void RefreshGlobalFlags();
}

// The flags that hold for the whole game and for its managers, loaded from Resources
public class FlagCategoryList : SingletonSerializedScriptableObject<FlagCategoryList>
{
    public List<Flag> GlobalAndManagerFlags = new List<Flag>();

    public List<IGlobalFlagsListener> managersToRefresh = new List<IGlobalFlagsListener>();

    public static FlagCategoryList FlagCatList
    {
        get { return Instance; }
    }
}
