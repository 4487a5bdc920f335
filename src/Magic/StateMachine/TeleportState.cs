/*
 * A state-machine state for teleporting that links no data asset. On each physics step it runs the
 * base state update and then has the controller's TeleportMoveHandler advance the teleport. Clone
 * gives the copy its own child-id and tag lists but the same state machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller vanishes and reappears where its teleport handler sends it
    [Serializable]
    public class TeleportState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            return new TeleportState()
            {
                parentStateID = parentStateID,
                childstatesID = new List<int>(childstatesID),
                tags = new List<string>(tags),
                stateMachine = stateMachine,
            };
        }

        public override void FixedUpdateState()
        {
            base.FixedUpdateState();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<TeleportMoveHandler>().UpdateTeleport();
        }
    }
}
