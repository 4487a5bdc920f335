/*
 * Holds the attack's stunDamage from start to exit and returns it to 0 afterward.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using MagicLib;

public class AddStunBehavior : GenericAttackBehavior
{
    public float stunDamage;

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        AddStunData paralisysDate = data as AddStunData;

        stunDamage = paralisysDate.stunDamage;
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        stunDamage = 0;
    }
}
