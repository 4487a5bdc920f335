using System;

/// <summary>
/// Chance add data made to be activated only for wanted damage type.
/// </summary>
[Serializable]
public class StatusChanceDamageType : StatusChance
{
    /// <summary>
    /// Bit mask of damage types, tested against the attacking collider's damage type.
    /// </summary>
    public int damageTypeMask;
    public DamageReceiver.DamageTypeMaskType maskType;

    public override string InfoboxMessage => "Chance to add only for specific damage type";

    /// <summary>
    /// Is condition valid ?
    /// </summary>
    /// <param name="fightComponent"></param>
    /// <param name="receiver"></param>
    /// <param name="asg"></param>
    /// <param name="weaponUsed"></param>
    /// <returns></returns>
    public override bool IsConditionValid(FightComponent fightComponent, DamageReceiver receiver, AttackSetGroup asg, Flag weaponUsed)
    {
        // This line is similar to FightCollider.DamageType, but it has to work in editor.
        int damageType = fightComponent == null || fightComponent.fightCol == null ? 0 : fightComponent.fightCol.OverrideDamageTypeEnable ? fightComponent.fightCol.OverrideDamageType : fightComponent.fightCol.allData.CurrentData.damageType;
        switch (maskType)
        {
            case DamageReceiver.DamageTypeMaskType.OnlyWhenType:
                // Passes when either side is All or any bit is shared. For example, mask 0b0110
                // passes type 0b0100 and fails type 0b0001.
                if (damageTypeMask != DamageTypeList.All
                    && damageType != DamageTypeList.All
                    && (damageTypeMask & damageType) == 0)
                {
                    return false;
                }
                break;
            case DamageReceiver.DamageTypeMaskType.IgnoreType:
                // Fails only when neither side is None and the type is All or shares a bit with
                // the mask.
                if (damageTypeMask != DamageTypeList.None
                    && damageType != DamageTypeList.None
                    && (damageType == DamageTypeList.All || (damageTypeMask & damageType) != 0))
                {
                    return false;
                }
                break;
        }
        return true;
    }

    protected override bool CustomEquals(StatusChance otherStatusChance)
    {
        StatusChanceDamageType otherDamageTypeChance = otherStatusChance as StatusChanceDamageType;
        // Requires the same subclass with the same mask and mode.
        return otherDamageTypeChance != null
            && damageTypeMask == otherDamageTypeChance.damageTypeMask
            && maskType == otherDamageTypeChance.maskType;
    }
}
