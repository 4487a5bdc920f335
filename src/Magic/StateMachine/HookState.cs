using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller swings on its hook, moved by its hook manager; leaving the state for another lets the hook go
    [Serializable]
    public class HookState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            return new HookState()
            {
                parentStateID = parentStateID,
                childstatesID = new List<int>(childstatesID),
                tags = new List<string>(tags),
                stateMachine = stateMachine,
            };
        }

        public override void Exit()
        {
            base.Exit();
            HookManager hook = StateMachine.CustomController.GetSpecificBehaviorOrNull<HookManager>();
            if (hook.IsHookAttached())
            {
                hook.ExitHook();
            }
        }
    }
}
