/*
 * Lets a status chance apply only when the weapon flag used for the hit belongs to one of the
 * listed categories. A missing weapon flag or a null entry never matches, and equality compares
 * the category lists entry by entry.
 */
using System;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;

/// <summary>
/// Chance to be activated only for specific weapon's category.
/// </summary>
[Serializable]
public class StatusChanceWeaponType : StatusChance
{
    #region Fields

    /// <summary>
    /// Defaults to one empty entry.
    /// </summary>
    [UniqueFlagCategory] public List<string> onlyCategory = new(1) { "" };

    #endregion

    public override string InfoboxMessage => "Chance to add only for specific weapon type (Scythe / Cape / Mana)"; 

    #region StatusChance Functions

    /// <summary>
    /// Is chance conditionnal valid ?
    /// </summary>
    /// <param name="fightComponent"></param>
    /// <param name="receiver"></param>
    /// <param name="asg"></param>
    /// <param name="weaponUsed"></param>
    /// <returns></returns>
    public override bool IsConditionValid(FightComponent fightComponent, DamageReceiver receiver, AttackSetGroup asg, Flag weaponUsed)
    {
        for (int i = 0; i < onlyCategory.Count; i++)
        {
            // weaponUsed goes through Unity's bool conversion, so a null or destroyed flag fails;
            // one matching category is enough.
            if (onlyCategory[i] != null && weaponUsed && onlyCategory[i].Equals(weaponUsed.GetCategory))
            {
                return true;
            }
        }
        return false;
    }

    protected override bool CustomEquals(StatusChance otherStatusChance)
    {
        StatusChanceWeaponType otherWeaponTypeChance = otherStatusChance as StatusChanceWeaponType;
        if (otherWeaponTypeChance != null)
        {
            // Null lists or differing lengths make the chances unequal.
            if (otherWeaponTypeChance.onlyCategory == null || onlyCategory == null || otherWeaponTypeChance.onlyCategory.Count != onlyCategory.Count)
            {
                return false;
            }

            for (int i = 0; i < onlyCategory.Count; i++)
            {
                // Order matters here: [Scythe, Cape] differs from [Cape, Scythe], and string !=
                // compares ordinally.
                if (otherWeaponTypeChance.onlyCategory[i] != onlyCategory[i])
                {
                    return false;
                }
            }

            return true;
        }

        // A chance of another subclass is never equal.
        return false;
    }

    #endregion
}
