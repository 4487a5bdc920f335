/*
 * Holds the damage-type bit mask that OverrideDamageTypeAttackBehaviour applies, under id 12.
 */
using System;
using UnityEngine;

public class OverrideDamageTypeAttackBehaviourData : AttackSubBehaviorData
{
    public override int uniqueID => 12;

    public override Type neededBehavior => typeof(OverrideDamageTypeAttackBehaviour);
    
    [DamageTypeAttribute]
    public int overrideDamageType;

}
