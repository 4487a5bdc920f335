/*
 * Lists damage type names in a ScriptableObject loaded lazily from Resources and maps each name to
 * a bit flag, so several types combine into one int mask; None (0) and All (-1, every bit set) act
 * as sentinels.
 */
using UnityEngine;

public class DamageTypeList : ScriptableObject
{
    public string[] allTypes;
    const int NONE_VALUE = 0;
    const int ALL_VALUE = -1;
    static DamageTypeList damageTypeList;
    public static int None => NONE_VALUE;
    public static int All
    {
        get
        {
            return ALL_VALUE;
        }
    }

    const string LIST_NAME = "DamageTypeList";

    public static DamageTypeList DamageTypes
    {
        get
        {
            Load();
            return damageTypeList;
        }
        set
        {
            damageTypeList = value;
        }
    }

    /// <summary>
    /// Index 0 gives 1, index 1 gives 2 and index 3 gives 8; an unknown name returns All.
    /// </summary>
    public int GetTypeValue(string type)
    {
        for (int i = 0; i < allTypes.Length; i++)
        {
            if (allTypes[i] == type)
            {
                //first type index is useless (starting at 1)
                if (i == 0)
                {
                    return 1;
                }
                return (int)Mathf.Pow(2, (i));
            }
        }
        return ALL_VALUE;
    }

    /// <summary>
    /// Loads and caches the asset on first access, or again after it has been set to null.
    /// </summary>
    static void Load()
    {
        if (!damageTypeList)
        {
            damageTypeList = (DamageTypeList)Resources.Load(LIST_NAME);
        }
    }
}

public class DamageTypeAttribute : PropertyAttribute { }
