using UnityEngine;

// The game's flag skill: its input puts the skill's flags on the controller while held, until its duration ends; its cooldown follows
public class MagicAddFlagSkill : AddFlagSkill
{
    public override int SkillHoldInputID => MagicInputName.SkillHold;

    public override void UpdateSkill()
    {
        cooldownTime -= Time.deltaTime;
        if (isSkillActive && durationTime > 0f)
        {
            durationTime -= Time.deltaTime;
            if (durationTime <= 0f)
            {
                DisableSkill();
                return;
            }
        }
        UpdateSkillWithInput();
    }

    public override void UpdateSkillWithInput()
    {
        if (!isSkillActive)
        {
            if (cooldownTime <= 0f && input.GetInputValue(MagicInputName.Skill))
            {
                EnableSkill();
            }
        }
        else if (!input.GetInputValue(SkillHoldInputID))
        {
            DisableSkill();
        }
    }
}
