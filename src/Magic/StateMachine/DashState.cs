using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller dashes: its dash handler moves it each fixed step and ends the dash when the state is left
    [Serializable]
    public class DashState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            return new DashState()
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
            StateMachine.CustomController.GetSpecificBehaviorOrNull<DashHandler>().FixedUpdateDash();
        }

        public override void Exit()
        {
            base.Exit();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<DashHandler>().ExitDash();
        }
    }
}
