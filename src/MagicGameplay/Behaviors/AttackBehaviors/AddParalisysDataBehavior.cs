/*
 * Exposes the current attack's paralysis data through lastHitData while the attack runs.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using MagicLib;

public class AddParalisysBehavior: GenericAttackBehavior
{
    public AddParalisysData lastHitData { get; set; }

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        AddParalisysData paralisysDate = data as AddParalisysData;
        // lastHitData stays null unless the handle is true for this controller, and exit always
        // clears it.
        if (paralisysDate.paralisysHandle.GetValue(controller))
            lastHitData = paralisysDate;
        else
            lastHitData = null;
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        lastHitData = null;
    }
}
