/*
 * Lets a status chance apply only to attacks from listed attack set groups, matched by name.
 * saved_ASG holds the serialized names that both the validity check and equality use.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Chance data to be able to be enabled only for specific ASG.
/// </summary>
[Serializable]
public class StatusChanceWeaponAsg : StatusChance
{
    #region Fields

    /// <summary>
    /// Not serialized and not read by the checks in this class.
    /// </summary>
    [NonSerialized] public List<AttackSetGroup> allowedASG = new(0);
    [SerializeField] private List<string> saved_ASG;

    #endregion

    public override string InfoboxMessage => "Only on specific ASG";

    /// <summary>
    /// Check if correct.
    /// </summary>
    /// <param name="fightComponent"></param>
    /// <param name="receiver"></param>
    /// <param name="asg"></param>
    /// <param name="weaponUsed"></param>
    /// <returns></returns>
    public override bool IsConditionValid(FightComponent fightComponent, DamageReceiver receiver, AttackSetGroup asg, Flag weaponUsed)
    {
        // A missing name list logs an error and rejects every hit.
        if (saved_ASG == null)
        {
            MagicDebug.DebugLogError("Saved ASG is null");
            return false;
        }


        // A hit with no attack set group never matches.
        if (asg == null)
        {
            return false;
        }

        for (int i = 0; i < saved_ASG.Count; i++)
        {
            // Ordinal comparison against the asset name, so renaming an AttackSetGroup breaks the
            // match.
            if (saved_ASG[i].Equals(asg.name))
            {
                return true;
            }
        }

        return false;
    }

    protected override bool CustomEquals(StatusChance otherStatusChance)
    {
        StatusChanceWeaponAsg otherWeaponAsgChance = otherStatusChance as StatusChanceWeaponAsg;
        if (otherWeaponAsgChance != null)
        {
            // Lists of different length never match; otherwise order is ignored, so [A, B] equals
            // [B, A].
            if (otherWeaponAsgChance.saved_ASG == null || saved_ASG == null || otherWeaponAsgChance.saved_ASG.Count != saved_ASG.Count)
            {
                return false;
            }

            for (int i = 0; i < saved_ASG.Count; i++)
            {
                if (!otherWeaponAsgChance.saved_ASG.Contains(saved_ASG[i]))
                {
                    return false;
                }
            }

            return true;
        }

        // A chance of another subclass is never equal.
        return false;
    }
}
