/*
 * Decision that names an entry of SpecificDecisionLink's handler array by index, plus a string
 * passed to that entry.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecificDecision : GenericCombatBehaviorHandler.GenericAttackDecision<SpecificDecisionLink>
{
    public int index;
    public string param;

    public override string DescriptionPrefix => "Specific";
}
