/*
 * Attack decision that carries the flag which SimpleAttackDecisionLink passes to the fight
 * component's weapon attack.
 */
using System;
using UnityEngine;

[Serializable]
public class SimpleAttackDecision : GenericCombatBehaviorHandler.GenericAttackDecision<SimpleAttackDecisionLink>
{
    public Flag asgToLaunch;

    public override string DescriptionPrefix => "Simple Attack";
}
