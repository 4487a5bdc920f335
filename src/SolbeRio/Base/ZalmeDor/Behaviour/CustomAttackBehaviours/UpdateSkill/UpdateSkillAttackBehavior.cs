/*
 * On every update of the attack, tells the SkillsManager's current skill data to update itself
 * from the weapon. The manager is looked up among the controller's children if unset.
 */
using UnityEngine;

public class UpdateSkillAttackBehavior : GenericAttackBehavior
{
    public SkillsManager skillM = null;

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);

        skillM.allData.CurrentData.UpdateSkillFromWeapon();
    }

    #region Detect

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (skillM == null)
            skillM = controller.GetComponentInChildren<SkillsManager>();
    }

    #endregion

}
