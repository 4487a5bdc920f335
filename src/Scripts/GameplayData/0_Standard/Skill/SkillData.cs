/*
 * Abstract data shared by skills: an in-game description plus a cooldown and a duration that both
 * default to -1; AddFlagSkill applies the cooldown only when it is positive.
 */
using Magic.Helpers;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

/// <summary>
/// Defines how a skill is done
/// </summary>
public abstract class SkillData : GameData
{
    public FlagInGameDescription skillInGameDesc;
    [Tooltip("Set a negative value to disables")] public HandleFloat cooldown = new HandleFloat(-1f, "cooldown", typeof(SkillData));
    [Tooltip("Set a negative value to disables")] public HandleFloat duration = new HandleFloat(-1f, "duration", typeof(SkillData));
}
