/*
 * Keeps one skill per flag set for a controller and forwards frame and physics updates to the
 * skill the current flags select. When the flags change that selection, the old skill is exited
 * before the new one is entered.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Allows a controller to have one or more of a skill and be able to change between them by changing a flag
/// </summary>
public class SkillsManager : MagicBehavior, IFlagable, IOnUpdate, IOnFixedUpdate
{
    public CustomFlagToData allData = new CustomFlagToData();
    [Serializable] public class CustomFlagToData : FlagToDataList<Skill, Couple> { }
    [Serializable] public class Couple : FlagDataCouple<Skill> { }

    protected override void LinkAllDependencies()
    {

    }

    public void SetThisFlags(List<Flag> flags)
    {
        // The current skill must be captured before the refresh, because afterwards CurrentData
        // already points at the new skill. Exit and enter run only when
        // RefreshCurrentDataFromFlags returns true.
        var currentSkill = this.allData.CurrentData;

        if (this.allData.RefreshCurrentDataFromFlags(flags))
        {
            currentSkill.OnExitSkill();
            this.allData.CurrentData.OnEnterSkill();
        }
    }

    public void OnUpdate()
    {
        this.allData.CurrentData.UpdateSkill();
    }
    public void OnFixedUpdate()
    {
        this.allData.CurrentData.FixedUpdateSkill();
    }

    public FlagInGameDescription GetSkillDescription(Flag skillFlag)
    {
        // Returns null when no skill is tied to that flag.
        var skill = this.allData.GetDataDependingOnUniqueFlag(skillFlag);
        if (skill != null)
        {
            return skill.GetSkillDescription();
        }

        return null;
    }

    /// <summary>
    /// Base for each selectable skill; its description is taken from its data's skillInGameDesc.
    /// </summary>
    public abstract class Skill : MagicBehavior
    {
        public abstract bool CanUseNow();
        public abstract void Use();
        public abstract void UpdateSkill();
        public abstract void UpdateSkillWithInput();
        public abstract void FixedUpdateSkill();
        public abstract SkillData GetSkillData();

        public virtual void UpdateSkillFromWeapon()
        {

        }

        public virtual void OnExitSkill()
        {
        }

        public virtual void OnEnterSkill()
        {
        }

        public FlagInGameDescription GetSkillDescription()
        {
            return this.GetSkillData().skillInGameDesc;
        }
    }
}
