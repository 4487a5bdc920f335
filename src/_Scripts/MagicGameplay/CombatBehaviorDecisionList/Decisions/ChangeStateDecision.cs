/*
 * Decision data naming the state that ChangeStateDecisionLink moves the state machine into.
 */
using UnityEngine;

[System.Serializable]
public class ChangeStateDecision : GenericCombatBehaviorHandler.GenericAttackDecision<ChangeStateDecisionLink>
{
    public override string DescriptionPrefix => "ChangeState";
    public string stateToTransiTo = string.Empty;
}
