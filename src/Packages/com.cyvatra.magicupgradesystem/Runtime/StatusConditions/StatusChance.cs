/*
 * Base for serializable conditions that let a status be applied with a given probability.
 * Subclasses override IsConditionValid to limit the hit context and CustomEquals to compare their
 * extra fields. Equals compares chance, the temporary flag and timeEnable first, then defers to
 * CustomEquals.
 */
using System;
using Magic.Helpers;
using Magic.Merge.Core.Utils;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;



[Serializable]
public abstract class StatusChance : IEquatable<StatusChance>
{
    #region Fields

    [Range(0f, 1f)] public float chance = 1f;

    public bool isChanceTemporary;

    public float timeEnable;

    #endregion

    public virtual string InfoboxMessage => "Flat chance to add";

    #region StatusChance Functions

    /// <summary>
    /// The base accepts every hit context.
    /// </summary>
    public virtual bool IsConditionValid(FightComponent fightComponent, DamageReceiver receiver, AttackSetGroup asg, Flag weaponUsed)
    {
        return true;
    }

    #endregion

    public bool Equals(StatusChance otherChance)
    {
        if (otherChance == null)
        {
            return false;
        }

        if (ReferenceEquals(this, otherChance))
        {
            return true;
        }

        // Float fields are compared exactly, so 0.5 and 0.50001 differ.
        return chance == otherChance.chance
            && isChanceTemporary == otherChance.isChanceTemporary
            && timeEnable == otherChance.timeEnable
            && CustomEquals(otherChance);
    }

    /// <summary>
    /// The base adds no further fields to compare.
    /// </summary>
    protected virtual bool CustomEquals(StatusChance otherChance)
    {
        return true;
    }


}
