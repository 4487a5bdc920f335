/*
 * Base data for one sub-behavior of an attack. It names the behavior type that runs it, gives an
 * optional time window within the attack, and holds flag rules that decide whether it may be
 * picked. CanBeChoosed applies those rules against the currently active flags.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

public abstract class AttackSubBehaviorData : GameData
{
    public abstract int uniqueID { get; }
    [Space]
    public bool onlyChoosableWhenFlagIsOn;
    [FormerlySerializedAs("choosableWhenOneThisFlagIsActive")]
    public List<Flag> flagToTest = new List<Flag>();

    public FlagTestType flagTestType;

    public ControllerConditionGroup conditionsToTest = new ControllerConditionGroup();

    public bool hasSpecificTiming;

    [Min(0)]
    public float beginTime;
    [Tooltip("-1 means it end at the end of the attack")]
    public float endTime = -1;

    public abstract System.Type neededBehavior { get; }

    /// <summary>
    /// Any endTime of 0 or below counts as having no specific end, not only -1.
    /// </summary>
    public bool HasSpecificEndTime => endTime > 0;
    /// <summary>
    /// The sub-behavior runs at attack start when no timing is set or when its window begins at 0.
    /// </summary>
    public bool ExecuteAtStart => !hasSpecificTiming || beginTime == 0;

    public int UniqueID { get => uniqueID; }

    public bool CanBeChoosed(List<Flag> flags)
    {
        switch (flagTestType)
        {
            default:
            case FlagTestType.AtLeastOne:
                // With the flag requirement off, every test type passes. Otherwise AtLeastOne
                // delegates to Flag.ContainsOneOf on the active flags and this list.
                return onlyChoosableWhenFlagIsOn ? Flag.ContainsOneOf(flags, flagToTest) : true;
            case FlagTestType.AllOfThem:
                {
                    if (!onlyChoosableWhenFlagIsOn)
                    {
                        return true;
                    }

                    // AllOfThem stops at the first listed flag that is missing from the active
                    // list. An empty flagToTest passes.
                    bool flagFound = true;
                    for (int i = 0; i < flagToTest.Count; i++)
                    {
                        if (!flags.Contains(flagToTest[i]))
                        {
                            flagFound = false;
                            break;
                        }
                    }
                    return flagFound;
                }
        }
    }

    public enum FlagTestType { AtLeastOne, AllOfThem }
}
