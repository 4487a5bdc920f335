/*
 * Passes once the number of counted valid hits reaches the threshold; with a threshold of 4, the
 * fourth counted hit passes.
 */
using System;
using UnityEngine;

[Serializable]
public class HitTimesCounterAttackCondition : CounterAttackCondition
{
    public int nbTimesThreshold = 4;
    public override bool Check(CounterAttackBehavior ownerBehavior, DamageReceiver receiver, FightCollider atkCollider)
    {
        return ownerBehavior.NbTimesHitted >= nbTimesThreshold;
    }
}
