using Sirenix.OdinInspector;
using System;

/// <summary>
/// Chance always possible data.
/// </summary>
[Serializable]
public class StatusChanceFlat : StatusChance
{
    /// <summary>
    /// Adds no fields, so equality rests on the base chance fields.
    /// </summary>
    public override string InfoboxMessage => "Flat chance to add";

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
        // always TRUE.
        return true;
    }
}
