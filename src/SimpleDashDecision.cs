/*
 * Dash decision with no settings; SimpleDashDecisionLink does the work.
 */
using System;
using UnityEngine;

[Serializable]
public class SimpleDashDecision : GenericCombatBehaviorHandler.GenericAttackDecision<SimpleDashDecisionLink>
{
    public override string DescriptionPrefix => "Dash";
}
