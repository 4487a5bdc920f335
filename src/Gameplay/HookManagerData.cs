/*
 * Tuning for the hook skill: launch mode, what happens when hooked time runs out, speeds scaled by
 * frame time, the auto-hook radius, and time limits in seconds.
 */
using UnityEngine;

public class HookManagerData : SkillData
{
    public enum Behavior
    {
        EveryWhere,
        OnlyGPE
    }
    public enum BehaviorAtEndOfTime
    {
        Leave,
        ChangeSide
    }

    public Behavior behavior;

    public BehaviorAtEndOfTime atEndofTime = BehaviorAtEndOfTime.ChangeSide;
    public float speedWhenHooked = 40f;
    public float hookSpeed = 40f;
    public float maxZoneAutoHookRadius = 30f;
    public float maxLaunchHookObjDuration = 2f;
    public float maxHookedDuration = 2f;
}
