/*
 * When chosen, adds duration seconds of sub-decision cooldown, shown in the description.
 */
using System;
using UnityEngine;

[Serializable]
public class WaitDecision : GenericCombatBehaviorHandler.GenericAttackDecision<WaitDecisionLink>
{
    public override string DescriptionPrefix => $"Wait {duration} s";
    public float duration = 1;
}
