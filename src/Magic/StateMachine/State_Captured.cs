/*
 * Holds the controller on a target: each fixed step while the state is active, it copies the
 * target's position to the controller. ShouldStayCaptured refuses every exit, and Exit clears the
 * target but leaves ShouldStayCaptured as it was.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller is held at a position; it leaves only when allowed to
    [Serializable]
    public class State_Captured : State
    {
        public bool ShouldStayCaptured { get; set; }

        public InGamePositionTarget CapturedPosition { get; set; }

        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            // The clone starts uncaptured, because ShouldStayCaptured and CapturedPosition are not
            // copied.
            return new State_Captured()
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
            // Unity null tests skip the copy when the target or the controller is gone.
            if (isActive && CapturedPosition && stateMachine.controller)
            {
                stateMachine.controller.transform.position = CapturedPosition.transform.position;
            }
        }

        public override bool CanExitState(string nextStateTag)
        {
            if (ShouldStayCaptured)
            {
                return false;
            }
            return base.CanExitState(nextStateTag);
        }

        public override void Exit()
        {
            base.Exit();
            CapturedPosition = null;
        }
    }
}
