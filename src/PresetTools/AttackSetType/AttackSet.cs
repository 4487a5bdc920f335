/*
 * A set of attacks together with a flag rule that decides whether the set can be picked. Flag
 * assignment and refresh are forwarded to each attack, skipping null or destroyed entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackSet : IFlagable
{
    public Attack[] allAttacks = new Attack[0];

    public List<Flag> choosableWhenOneThisFlagIsActive = new List<Flag>();
    public bool onlyChoosableWhenFlagIsOn;

    public bool CanBeChoosed(List<Flag> flags)
    {
        // With the requirement off, the set is always choosable. Otherwise the result is
        // Flag.ContainsOneOf on the active flags and this set's list.
        return !onlyChoosableWhenFlagIsOn || Flag.ContainsOneOf(flags, choosableWhenOneThisFlagIsActive);
    }

    public enum AttackSetType
    {
        Normal,
        Air,
        Heavy,
        Up,
    }

    public void SetThisFlags(List<Flag> flags)
    {
        for (int i = 0; i < allAttacks.Length; i++)
        {
            if (allAttacks[i])
            {
                allAttacks[i].SetThisFlags(flags);
            }
        }
    }

    public void Refresh()
    {
        for (int i = 0; i < allAttacks.Length; i++)
        {
            if (allAttacks[i])
            {
                allAttacks[i].Refresh();
            }
        }
    }
}
