/*
 * Carries out a change-state decision: after the base linker's Choose, it asks the state machine
 * to transition to the state named in the decision.
 */
using Magic.StateMachine;
using UnityEngine;

public class ChangeStateDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public StateMachine stateMachine;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }
    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        ChangeStateDecision stateDecision = decision as ChangeStateDecision;
        stateMachine.TransitionTo(stateDecision.stateToTransiTo);
    }

    protected override void LinkAllDependencies()
    {
        // A state machine set in the inspector is kept; otherwise the first one found in the
        // controller's children is used.
        if (stateMachine == null)
        {
            stateMachine = controller.GetComponentInChildren<StateMachine>();
        }
    }
}
