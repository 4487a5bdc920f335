/*
 * Maps each enum value of the type argument to an override type, where 0 means no override.
 * InitOverideSet rebuilds the map with every value at 0, and Add throws if two enum members share
 * a value.
 */
using System.Collections.Generic;
using UnityEngine;


public class OverideSet<AbilitySet>
{
    Dictionary<int, int> overideSet;

    public void InitOverideSet(object obj = null)
    {
        overideSet = new Dictionary<int, int>();
        for (int i = 0; i < GlobalAbilitySet<AbilitySet>.allAbilityValues.Length; i++)
        {
            overideSet.Add (GlobalAbilitySet<AbilitySet>.allAbilityValues[i], 0);
        }
    }

    public void SetOveride (int type, int overideType)
    {
        if (overideSet.ContainsKey(type))
        {
            overideSet[type] = overideType;
        }
    }

    public int GetOveride(int type)
    {
        if (overideSet.ContainsKey(type))
        {
            return overideSet[type];
        }
        return 0;
    }

    public bool IsOveride(int type)
    {
        // Unlike GetOveride, this throws KeyNotFoundException for an unknown type.
        return overideSet[type] != 0;
    }
}
