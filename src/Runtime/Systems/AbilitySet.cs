/*
 * Keeps an on/off flag per ability, keyed by position 0..N-1 in GlobalAbilitySet's enum value list
 * rather than by enum value. InitAbilitySet turns every flag on, and ApplyAbilitySet copies an
 * edition's flags position by position; positions with no key are ignored.
 */
using System.Collections.Generic;
using UnityEngine;


public class AbilitySet<AbilityType>
{
    Dictionary<int, bool> abilitySet = new Dictionary<int, bool>();

    public void InitAbilitySet(object obj = null)
    {
        abilitySet.Clear();
        for(int i = 0; i < GlobalAbilitySet<AbilityType>.allAbilityValues.Length; i++)
        {
            abilitySet.Add(i, true);
        }
    }

    public void ApplyAbilitySet(AbilitySetEdition<AbilityType> toApply)
    {
        for(int i = 0; i < toApply.allValues.Length; i++)
        {
            EnableAbility(i, toApply.allValues[i]);
        }
    }

    public void EnableAbility(int type, bool enable)
    {
        if (abilitySet.ContainsKey(type))
        {
            abilitySet[type] = enable;
        }
    }

    public bool IsAbilityAvailable(int type)
    {
        // Throws KeyNotFoundException for a type outside 0..N-1, or before InitAbilitySet has run.
        return abilitySet[type];
    }
}
