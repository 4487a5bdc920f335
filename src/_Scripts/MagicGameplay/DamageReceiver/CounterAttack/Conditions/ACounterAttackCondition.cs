/*
 * Base for the rules a hit must pass in counter-attack condition lists.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class CounterAttackCondition
{
    public abstract bool Check(CounterAttackBehavior ownerBehavior, DamageReceiver receiver, FightCollider atkCollider);
}
