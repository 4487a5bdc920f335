/*
 * While an attack runs, forces the damage type that the fight collider inflicts. The type is a bit
 * mask: if an override is already active the new bits are OR-ed in (for example 1 and 4 give 5),
 * otherwise it replaces the old value. Exit only disables the override and leaves the mask stored.
 */
using UnityEngine;

public class OverrideDamageTypeAttackBehaviour : GenericAttackBehavior
{
    public FightCollider fightCollider = null;

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        var overrideData = data as OverrideDamageTypeAttackBehaviourData;
        if (fightCollider.OverrideDamageTypeEnable)
            fightCollider.OverrideDamageType |= overrideData.overrideDamageType;
        else
            fightCollider.OverrideDamageType = overrideData.overrideDamageType;

        fightCollider.OverrideDamageTypeEnable = true;
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        
        fightCollider.OverrideDamageTypeEnable = false;
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (fightCollider == null)
            fightCollider = controller.transform.GetComponentInChildren<FightCollider>();
    }

}
