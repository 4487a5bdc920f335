/*
 * Maps attack-set category names to their positions in one asset's string array, and maps
 * positions back to names. The asset is cached in a static field and is loaded from Resources the
 * first time the static property is read, so both lookups work without any setup call.
 */
using Magic.Gameplay;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/Gameplay/AttackSet Type List", order = 1000)]
public class AttackSetTypeList : GameData
{
    private const string LIST_NAME = "AttackSetTypeList";

    public string[] allCategories;

    private static AttackSetTypeList attackSetTypeList;
    public static AttackSetTypeList AttackSetTypeListProp 
    { 
        get
        {
            // Load does nothing while a live asset is cached, so a value assigned through the
            // setter is kept rather than replaced by the Resources copy.
            Load();
            return attackSetTypeList;
        }
        
        set
        {
            attackSetTypeList = value;
        }
    }

    public static int GetType(string typeName)
    {
        for (int i = 0; i < AttackSetTypeListProp.allCategories.Length; i++)
        {
            if (AttackSetTypeListProp.allCategories[i] == typeName)
            {
                return i;
            }
        }
        // A name that matches no entry gives -1. With duplicate names, the first index wins.
        return -1;
    }

    public static string GetTypeName(int typeIndex)
    {
        if (typeIndex < 0 || typeIndex >= AttackSetTypeListProp.allCategories.Length)
        {
            return "None";
        }
        return AttackSetTypeListProp.allCategories[typeIndex];
    }

    static void Load()
    {
        if (!attackSetTypeList)
        {
            attackSetTypeList = Resources.Load<AttackSetTypeList>(LIST_NAME);
        }
    }
}

public class AttackSetTypeOdinAttribute : System.Attribute { }
