/*
 * Attack sub-behavior data holding the cooldown handle that CooldownHoldAttackBehavior reads when
 * the attack ends.
 */
using System;
using Magic.Helpers;
using UnityEngine;

public class CooldownHoldAttackData : AttackSubBehaviorData
{
    public HandleFloat cooldownHandle = new HandleFloat("Cooldown", typeof(CooldownHoldAttackData));

    public override int uniqueID => 3;
    public override Type neededBehavior => typeof(CooldownHoldAttackBehavior);

}
