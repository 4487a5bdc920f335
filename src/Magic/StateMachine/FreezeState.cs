/*
 * A state whose Enter and Exit call the freeze hooks of the controller's StunHandler, each after
 * the base class runs; it adds no per-frame work. Clone copies the parent ID and the child IDs and
 * tags into new lists, and shares the state machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller is frozen until something else changes its state
    [Serializable]
    public class FreezeState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            return new FreezeState()
            {
                parentStateID = parentStateID,
                childstatesID = new List<int>(childstatesID),
                tags = new List<string>(tags),
                stateMachine = stateMachine,
            };
        }

        public override void Enter()
        {
            base.Enter();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StunHandler>().EnterStateFreeze();
        }

        public override void Exit()
        {
            base.Exit();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StunHandler>().ExitStateFreeze();
        }
    }
}
