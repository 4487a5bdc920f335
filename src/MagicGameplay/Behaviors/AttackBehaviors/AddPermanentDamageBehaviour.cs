/*
 * Publishes the attack's permanent-damage value through PermanentDamageFromAtk for the duration of
 * an attack.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using MagicLib;

public class AddPermanentDamageBehaviour : GenericAttackBehavior
{
    public float PermanentDamageFromAtk { get; set; }

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        AddPermanentDamageData damageData = data as AddPermanentDamageData;
        // Data of another type leaves the value as it was; exit sets it back to 0.
        if (damageData != null)
            PermanentDamageFromAtk = damageData.permanentDamagePercent.GetValue(controller);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        PermanentDamageFromAtk = 0;
    }
}
