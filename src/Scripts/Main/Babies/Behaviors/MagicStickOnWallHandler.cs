/*
 * Holds the controller on a wall it touches in the air. Each fixed step in NormalMovement tries to
 * enter StickOnWall. While in that state, FixedUpdateStickOnWall chooses between jumping off,
 * letting go, and the vertical movement set by the data's behavior. Entering adds a gravity
 * modifier and ExitStickOnWall removes it, so a hold must always end through that exit. Exiting
 * also sets the wall check's NoStickOnWall, which blocks a new hold while it is above zero.
 */
using Magic.StateMachine;
using UnityEngine;

// The game's stick on wall: in the air against a wall the controller holds on it (StickOnWall state), slides or climbs as its data says, and jumps off it
public class MagicStickOnWallHandler : StickOnWallHandler, IOnFixedUpdate
{
    public ControllerMovement movement;
    public WallCheckController wallCheck;
    public GroundCheck groundCheck;
    public GenericInputHandler inputHandler;
    public GenericGravityHandler gravityHandler;
    public ClassicJumpHandler jumpHandler;
    public UturnHandler uturn;
    public StateMachine stateMachine;

    /// <summary>
    /// The modifier added on entering, built with 0. It is kept so ExitStickOnWall removes that
    /// exact one, and it is null outside the state.
    /// </summary>
    private GenericGravityHandler.GravityModifier noGravity;

    public void OnFixedUpdate()
    {
        if (stateMachine.IsStateActive(StateNames.NormalMovement))
        {
            StartStickOnWallIfNecessary();
        }
    }

    public override bool StartStickOnWallIfNecessary()
    {
        StickOnWall_Data data = allData.CurrentData;
        // Refuses on the ground, with no wall ahead, while NoStickOnWall is above zero, or when
        // rising slower than the data's minimum. For example, with minimumYValToStick 0, a
        // controller already falling at y -2 gets no hold, while one rising at y 3 does.
        if (data.behavior == StickOnWall_Data.StickBehavior.doNothing || groundCheck.IsGrounded || !wallCheck.HasWallFront
            || wallCheck.NoStickOnWall > 0 || movement.Velocity.y < data.minimumYValToStick)
        {
            return false;
        }
        // Horizontal input times sprite direction is positive only when the stick points the way
        // the sprite faces. Facing -1 with input -0.8 gives 0.8 and passes; no input gives 0 and
        // refuses.
        if (data.OnlyStickOnWallIfStickInDirectionOfWall && inputHandler.GenericData.Horizontal * uturn.GetSpriteDirection() <= 0)
        {
            return false;
        }
        // The state machine can refuse the transition, so the state is checked before any field
        // changes or the modifier is added.
        stateMachine.TransitionTo(StateNames.StickOnWall);
        if (!stateMachine.IsStateActive(StateNames.StickOnWall))
        {
            return false;
        }
        IsHandlingWall = true;
        timeSinceInState = 0;
        noGravity = gravityHandler.AddGravityModifier(0);
        return true;
    }

    public override void UpdateStickOnWall()
    {
        timeSinceInState += Time.deltaTime;
    }

    // Jumps off the wall on the jump input; lets go on the ground, away from the wall or pushed down; else holds, slides or climbs
    public override void FixedUpdateStickOnWall()
    {
        StickOnWall_Data data = allData.CurrentData;
        float vertical = inputHandler.GenericData.Vertical;
        // The wall jump is tried first, so a pending jump wins over letting go. If
        // HandleShouldJumpOrWallJump refuses, the checks below still run.
        if (NeedWallJump() && jumpHandler.HandleShouldJumpOrWallJump(wallCheck, uturn, stateMachine))
        {
            stateMachine.TransitionTo(StateNames.NormalMovement);
            return;
        }
        // Pushing down exits only with fast fall off and after minimumTime, so a down press right
        // on entering keeps the hold. With fast fall on, down speeds the slide below instead.
        bool pushedDown = !data.canFastFall && vertical < data.verticalInputNeededToExit && timeSinceInState > data.minimumTime;
        if (groundCheck.IsGrounded || !wallCheck.HasWallFront || pushedDown)
        {
            stateMachine.TransitionTo(StateNames.NormalMovement);
            return;
        }
        // Zero adds no vertical movement. climbWalls scales the input by climbSpeed: input 0.5
        // with speed 4 gives 2 upward. Other non-alwaysStick behaviors wait timeBeforeFall, then
        // slide down at fallSpeed, or at fallSpeedFastFall when pushed below fastFallYStickVal.
        float speedY = 0;
        switch (data.behavior)
        {
            case StickOnWall_Data.StickBehavior.alwaysStick:
                break;
            case StickOnWall_Data.StickBehavior.climbWalls:
                speedY = vertical * data.climbSpeed;
                break;
            default:
                if (timeSinceInState >= data.timeBeforeFall)
                {
                    speedY = data.canFastFall && vertical < data.fastFallYStickVal ? -data.fallSpeedFastFall : -data.fallSpeed;
                }
                break;
        }
        movement.AddMovement(Vector2.up * speedY);
    }

    public override void ExitStickOnWall()
    {
        IsHandlingWall = false;
        timeSinceInState = 0;
        gravityHandler.RemoveGravityModifier(noGravity);
        noGravity = null;
        // StartStickOnWallIfNecessary reads this value and refuses a new hold while it is above
        // zero.
        wallCheck.NoStickOnWall = allData.CurrentData.noStickOnWallOnExit;
    }

    public override bool NeedWallJump()
    {
        // True on a jump press or while the jump's input buffer holds any input, so a buffered
        // press still counts.
        return inputHandler.GetInputValue(jumpHandler.JumpInputID) || jumpHandler.inputBuffer.InputCount > 0;
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // References set in the inspector are kept; only empty ones are looked up under the
        // controller.
        if (movement == null) movement = controller.GetComponentInChildren<ControllerMovement>();
        if (wallCheck == null) wallCheck = controller.GetComponentInChildren<WallCheckController>();
        if (groundCheck == null) groundCheck = controller.GetComponentInChildren<GroundCheck>();
        if (inputHandler == null) inputHandler = controller.GetComponentInChildren<GenericInputHandler>();
        if (gravityHandler == null) gravityHandler = controller.GetComponentInChildren<GenericGravityHandler>();
        if (jumpHandler == null) jumpHandler = controller.GetComponentInChildren<ClassicJumpHandler>();
        if (uturn == null) uturn = controller.GetComponentInChildren<UturnHandler>();
        if (stateMachine == null) stateMachine = controller.GetComponentInChildren<StateMachine>();
    }
}
