/*
 * Forwards Enter, each fixed step and Exit to the stun methods of the controller's StunHandler,
 * each after the base class runs. It shares that StunHandler with FreezeState, which calls the
 * handler's freeze methods instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller is stunned: its stun handler holds it for its stun time, then leaves
    [Serializable]
    public class StunState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            // Copies the IDs and tags into new lists; the state machine is shared.
            return new StunState()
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
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StunHandler>().EnterStateStun();
        }

        public override void FixedUpdateState()
        {
            base.FixedUpdateState();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StunHandler>().FixedUpdateStun();
        }

        public override void Exit()
        {
            base.Exit();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StunHandler>().ExitStateStun();
        }
    }
}
