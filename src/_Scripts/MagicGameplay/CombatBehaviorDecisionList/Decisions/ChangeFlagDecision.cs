/*
 * Decision data listing the flags to add to the controller and the game actions to run when
 * ChangeFlagDecisionLink chooses it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChangeFlagDecision : GenericCombatBehaviorHandler.GenericAttackDecision<ChangeFlagDecisionLink>
{
    public override string DescriptionPrefix => "Change Flag";
    public List<Flag> flagsToApply = new List<Flag>();
    public List<GameAction> actionsToDo = new List<GameAction>();
}
