/*
 * Each fixed step it reads the input handler's horizontal and vertical values and drives the
 * controller's ground movement and jump handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.StateMachine
{
    // The player's ground state: turns and runs from the horizontal input, jumps on the jump input
    [Serializable]
    public class NormalMovementState : State
    {
        public override UnityEngine.Object LinkedData => null;

        public override object Clone()
        {
            return new NormalMovementState()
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
            MagicCustomController c = StateMachine.CustomController;
            GroundControllerMovementClassic move = c.GetSpecificBehaviorOrNull<GroundControllerMovementClassic>();
            MagicJumpHandler jump = c.GetSpecificBehaviorOrNull<MagicJumpHandler>();
            GenericInputData input = c.GetSpecificBehaviorOrNull<MagicInputHandler>().GenericData;
            // Facing is chosen first, from the input, the velocity from before this step's
            // movement and whether a jump is running.
            move.uturn.MeshDirectionChoose(input.Horizontal, input.Vertical, move.Velocity.x, jump.IsJumping);
            // Only the horizontal input moves the controller; the second argument is fixed at 0.
            move.NormalMovement(input.Horizontal, 0f);
            // The jump check runs after the movement, and then the current jump and its behaviors
            // are updated.
            jump.HandleShouldJumpOrWallJump(move.wallCheckController, move.uturn, StateMachine);
            jump.FixedUpdateCurrentJumpAndBehaviors();
        }
    }
}
