/*
 * State with no behavior of its own and no linked data, used as a plain node in the hierarchy.
 * Clone copies its links with fresh tag and child-ID lists.
 */
using Magic.StateMachine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    [Serializable]
    public class EmptyState : State
    {

        public override object Clone()
        {
            return new EmptyState()
            {
                parentStateID = parentStateID,
                childstatesID = new List<int>(childstatesID),
                tags = new List<string>(tags),
                stateMachine = stateMachine,
            };
        }

        public override UnityEngine.Object LinkedData => null;
    }
}
