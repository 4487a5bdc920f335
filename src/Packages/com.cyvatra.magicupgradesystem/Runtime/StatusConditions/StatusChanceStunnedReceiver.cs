using System;

/// <summary>
/// Chance data to be activated only if receiver is stunned.
/// </summary>
[Serializable]
public class StatusChanceStunnedReceiver : StatusChance
{
    public override string InfoboxMessage => "Chance to add only if ennemy is stunned";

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
        StunHandler stun = null;
        // Fails without a receiver or without a StunHandler. IsStun is read only after
        // TryGetSpecificBehavior succeeds.
        return receiver != null && receiver.controller.TryGetSpecificBehavior(out stun) && stun.IsStun;
    }
}
