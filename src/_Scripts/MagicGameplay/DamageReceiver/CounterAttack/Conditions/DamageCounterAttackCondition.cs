/*
 * Passes when damage reaches the threshold, measured either across the counted hits or for the
 * latest hit alone.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageCounterAttackCondition : CounterAttackCondition
{
    [Serializable]
    public enum EBehavior
    {
        TOTAL,
        SINGLE_HIT,
    }

    public EBehavior behavior = EBehavior.SINGLE_HIT;
    /// <summary>
    /// With the default of 0, any non-negative damage passes.
    /// </summary>
    public float damageThreshold = 0;

    public override bool Check(CounterAttackBehavior ownerBehavior, DamageReceiver receiver, FightCollider atkCollider)
    {
        switch (behavior)
        {
            case EBehavior.TOTAL:
                // Counted hits are added before the launch conditions run, so in a launch list
                // this total includes the current hit.
                return ownerBehavior.TotalReceivedDamages >= damageThreshold;

            case EBehavior.SINGLE_HIT:
                return receiver.LastReceivedDamage >= damageThreshold;
        }
        return false;
    }
}
