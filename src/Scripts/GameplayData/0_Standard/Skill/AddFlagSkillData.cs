using System.Collections.Generic;
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Defines the rules of an Skill that can add flags on the controller
/// </summary>
public class AddFlagSkillData : SkillData
{
    /// <summary>
    /// Added on EnableSkill and removed by DisableSkill or OnExitSkill.
    /// </summary>
    public List<Flag> toAdd;
}
