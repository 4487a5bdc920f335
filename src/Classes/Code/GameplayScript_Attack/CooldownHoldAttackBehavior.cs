/*
 * On attack exit, sets the fight component's cooldown from the attack data's handle, which
 * ClassicFightComponent.OnUpdate then counts down.
 */
using Magic.Helpers;
using UnityEngine;

public class CooldownHoldAttackBehavior : GenericAttackBehavior
{
    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        var cd = data as CooldownHoldAttackData;

        fightComponent.CoodownBeforeNextAttack = cd.cooldownHandle.GetValue(controller);
    }
}
