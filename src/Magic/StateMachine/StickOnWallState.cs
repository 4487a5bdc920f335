using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller holds on a wall: its stick on wall handler moves it, jumps it off and lets it go when the state is left
    [Serializable]
    public class StickOnWallState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            return new StickOnWallState()
            {
                parentStateID = parentStateID,
                childstatesID = new List<int>(childstatesID),
                tags = new List<string>(tags),
                stateMachine = stateMachine,
            };
        }

        public override void UpdateState()
        {
            base.UpdateState();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StickOnWallHandler>().UpdateStickOnWall();
        }

        public override void FixedUpdateState()
        {
            base.FixedUpdateState();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StickOnWallHandler>().FixedUpdateStickOnWall();
        }

        public override void Exit()
        {
            base.Exit();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<StickOnWallHandler>().ExitStickOnWall();
        }
    }
}
