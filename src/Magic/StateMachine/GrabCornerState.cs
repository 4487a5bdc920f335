/*
 * Forwards the frame and fixed-step updates to the controller's CornerTriggerHandler, each after
 * the base class runs. On exit it stops corner handling only when the handler still has a target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The controller grabs a corner: its corner trigger handler carries it to the corner's target, then goes back to normal movement
    [Serializable]
    public class GrabCornerState : State
    {
        public override UnityEngine.Object LinkedData => null;

        /// <summary>
        /// Copies the IDs and tags into new lists; the state machine is shared.
        /// </summary>
        public override object Clone()
        {
            return new GrabCornerState()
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
            StateMachine.CustomController.GetSpecificBehaviorOrNull<CornerTriggerHandler>().UpdateCornerHandling();
        }

        public override void FixedUpdateState()
        {
            base.FixedUpdateState();
            StateMachine.CustomController.GetSpecificBehaviorOrNull<CornerTriggerHandler>().FixedUpdateCornerHandling();
        }

        public override void Exit()
        {
            base.Exit();
            CornerTriggerHandler handler = StateMachine.CustomController.GetSpecificBehaviorOrNull<CornerTriggerHandler>();
            // A CurrentTarget of Vector2.zero counts as no corner, so StopCornerTriggerHandling is
            // skipped.
            if (handler.CurrentTarget != Vector2.zero)
            {
                handler.StopCornerTriggerHandling(true);
            }
        }
    }
}
