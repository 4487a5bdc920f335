/*
 * Abstract base for skills that work by adding a set of flags to their controller. Subclasses call
 * EnableSkill to add the current data's flags, mark the skill active and load its duration. They
 * call DisableSkill to remove the flags and load the cooldown. Leaving the skill also removes the
 * flags.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Special Skill that automatically add flags on the controller
/// </summary>
public abstract class AddFlagSkill : SkillsManager.Skill
{
    public AddFlagSkillFlagToData allData = new AddFlagSkillFlagToData();
    [System.Serializable] public class AddFlagSkillFlagToData : FlagToDataList<AddFlagSkillData, AddFlagSkillCouple> { }
    [System.Serializable] public class AddFlagSkillCouple : FlagDataCouple<AddFlagSkillData> { }

    public GenericInputHandler input;
    public abstract int SkillHoldInputID { get; }

    protected bool isSkillActive;

    protected float cooldownTime;
    protected float durationTime;

    public override bool CanUseNow()
    {
        // This base never allows use; subclasses override it.
        return false;
    }

    protected void EnableSkill()
    {
        this.controller.AddFlags(allData.CurrentData.toAdd);
        this.isSkillActive = true;

        durationTime = allData.CurrentData.duration.GetValue(this.controller);
    }
    protected void DisableSkill()
    {
        this.controller.RemoveFlags(allData.CurrentData.toAdd);
        this.isSkillActive = false;

        durationTime = 0f;

        // A cooldown of zero or less, such as the default -1, leaves cooldownTime unchanged.
        if (allData.CurrentData.cooldown.GetValue(this.controller) > 0f)
            cooldownTime = allData.CurrentData.cooldown.GetValue(this.controller);
    }

    public override void FixedUpdateSkill()
    {

    }

    public override void OnExitSkill()
    {
        // Removes the flags but leaves isSkillActive as it was.
        this.controller.RemoveFlags(allData.CurrentData.toAdd);
    }

    public override void OnEnterSkill()
    {

    }

    public override void Use()
    {

    }

    public void SetThisFlags(List<Flag> flags)
    {
        this.allData.RefreshCurrentDataFromFlags(flags);
    }

    public override SkillData GetSkillData()
    {
        return this.allData.CurrentData;
    }

    protected override void LinkAllDependencies()
    {
        if (this.input == null)
        {
            this.input = this.controller.GetComponentInChildren<GenericInputHandler>();
        }
    }
}
