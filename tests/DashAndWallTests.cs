/*
 * Builds a player like the game's prefab, with jump, dash, wall stick and fast move, on a floor
 * beside a wall, and drives it through Rewired input that the tests set by hand while EngineLoop
 * advances time. Scene assembles and links the parts, letting a test change the data through
 * configure before linking, and runs 0.3 s before the test proper. Press holds a button for a few
 * steps, and JumpOnTheWall jumps right until the wall check reports a wall in front. The tests
 * check the state machine, the handlers' flags, the jumps left and the player's position.
 */
using System;
using Magic.StateMachine;
using Rewired;
using UnityEngine;
using Xunit;

public class DashAndWallTests : EngineTest
{
    /// <summary>
    /// Action indexes, in the order the names are given to Room.InputScene.
    /// </summary>
    const int HorizontalAction = 0, JumpAction = 1, DashAction = 2, FastMoveAction = 3;

    private Player input;
    private MagicCustomController player;
    private StateMachine states;
    private MagicJumpHandler jump;
    private MagicDashHandler dash;
    private DashHandlerData dashData;
    private ClassicJumpControllerData jumpData;
    private MagicFastMoveBehavior fastMove;
    private StickOnWall_Data stickData;

    // A room with a floor and a wall from x=2.5, the player on the floor, built as the game's prefab with its dash, wall and fast move
    private void Scene(Action configure = null)
    {
        input = Room.InputScene("Horizontal", "Jump", "Dash", "FastMove");
        // The floor's top is at y=0 and it spans x from -20 to 20; the wall rises from y=0 to 10.
        Block("Floor", new Vector2(0f, -0.5f), new Vector2(40f, 1f));
        Block("Wall", new Vector2(3f, 5f), new Vector2(1f, 10f));

        player = Room.GroundPlayer(new Vector2(0f, 0.1f));
        GameObject root = player.gameObject;
        GameObject wallCheckObject = new GameObject("WallCheck") { layer = Room.PlayerLayer };
        wallCheckObject.transform.SetParent(root.transform, false);
        wallCheckObject.transform.localPosition = new Vector2(0f, 0.8f);
        WallCheck wallCheck = wallCheckObject.AddComponent<WallCheck>();
        wallCheck.boxCol = wallCheckObject.AddComponent<BoxCollider2D>();
        // In the object's own space the trigger covers x from 0.35 to 0.65 and y from 0.5 to 1.1:
        // the local position lifts it 0.8, the offset moves it 0.5 along x.
        wallCheck.boxCol.size = new Vector2(0.3f, 0.6f);
        wallCheck.boxCol.offset = new Vector2(0.5f, 0f);
        wallCheck.boxCol.isTrigger = true;
        wallCheck.groundLayers = 1 << Room.Ground;
        root.AddComponent<RoomChangeDetector>(); // else PatternDetector adds it and gathers the behaviors twice, doubling their updates
        wallCheck.controllerWallcheck = root.GetComponent<ClassicWallCheckController>();
        wallCheck.controllerWallcheck.allData.DefaultData = Room.Data<WallCheckData>("WallCheck");
        wallCheck.controllerWallcheck.frontWallCheckComp = wallCheck;
        wallCheck.uturnH = root.GetComponent<UturnHandler>();

        states = root.GetComponent<StateMachine>();
        Room.AddState(states, new DashState(), StateNames.Dash);
        Room.AddState(states, new StickOnWallState(), StateNames.StickOnWall);

        jump = root.GetComponent<MagicJumpHandler>();
        jumpData = (ClassicJumpControllerData)jump.allData.DefaultData;
        jumpData.maxPossibleJumps.defaultValue = 2;
        WallJumpSubBehavior wallPush = Room.Data<WallJumpSubBehavior>("WallPush");
        wallPush.wallJumpXForce = 2f;
        wallPush.wallJumpForceXDuringTime = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // Keeps the prefab's first jump and adds a double jump and a wall jump with the push
        // above; with maxPossibleJumps 2 the theory checks what the wall jump does to that count.
        jumpData.allJumps = new[] { jumpData.allJumps[0], Room.Jump(JumpControllerData.JumpType.Double), Room.Jump(JumpControllerData.JumpType.WallJump, wallPush) };

        dashData = Room.Data<DashHandlerData>("Dash");
        // A flat curve at 1: at speed 10 for 0.2 s the dash would cover 2 units, above the 1 the
        // dash test asks.
        dashData.dashMove = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        dashData.speed = 10f;
        dashData.duration.defaultValue = 0.2f;
        dashData.maxAirDash = 1;
        dashData.canBeUsedOutsideOfSkill = true;
        dashData.inputWhenUsingOutOfSkill = MagicInputName.Dash;
        dash = root.AddComponent<MagicDashHandler>();
        dash.allData.DefaultData = dashData;
        stickData = Room.Data<StickOnWall_Data>("StickOnWall");
        // Sticks on any wall touched; the last test turns this to doNothing.
        stickData.behavior = StickOnWall_Data.StickBehavior.alwaysStick;
        root.AddComponent<MagicStickOnWallHandler>().allData.DefaultData = stickData;
        FastMoveData fastData = Room.Data<FastMoveData>("FastMove");
        fastData.canFastMove = true;
        fastData.shouldBeInDoubleJump = false;
        // A flat force of strength 15 for 0.2 s, shorter than the 0.3 s the fast move test waits
        // before checking it has ended.
        fastData.forceCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        fastData.strength = 15f;
        fastData.durationTime = 0.2f;
        fastMove = root.AddComponent<MagicFastMoveBehavior>();
        fastMove.allData.DefaultData = fastData;
        // Runs after the defaults and before linking, so a test's changes are in place when the
        // behaviors are gathered.
        configure?.Invoke();
        Room.LinkAsTheEditorDid(root);
        player.GetAllMagicBehaviours();
        root.SetActive(true);
        EngineLoop.Run(0.3f);
    }

    private static void Block(string name, Vector2 position, Vector2 size)
    {
        GameObject block = new GameObject(name) { layer = Room.Ground };
        block.AddComponent<BoxCollider2D>().size = size;
        block.transform.position = position;
    }

    /// <summary>
    /// Holds the button for two steps, then releases it and steps once more; tests read state only
    /// after that third step.
    /// </summary>
    private void Press(int action)
    {
        input.SetButton(action, true);
        EngineLoop.Step();
        EngineLoop.Step();
        input.SetButton(action, false);
        EngineLoop.Step();
    }

    [Fact]
    public void TheDashInputDashesThePlayerThroughTheDashStateUntilItEnds()
    {
        Scene();
        float startX = player.transform.position.x;

        Press(DashAction);
        Assert.True(states.IsStateActive(StateNames.Dash));
        Assert.True(dash.IsDashing);

        EngineLoop.Run(0.3f);
        Assert.True(player.transform.position.x - startX > 1f);
        Assert.False(dash.IsDashing);
        Assert.True(states.IsStateActive(StateNames.NormalMovement));
        Assert.Equal(1f, player.GetComponent<GenericGravityHandler>().GetTotalModifierRatio());
    }

    // Jumps toward the wall, holding right, until the player holds on it
    private void JumpOnTheWall(int jumps = 1)
    {
        input.SetAxis(HorizontalAction, 1f);
        for (int i = 0; i < jumps; i++)
        {
            Press(JumpAction);
        }
        ClassicWallCheckController walls = player.GetComponent<ClassicWallCheckController>();
        // Gives up after 50 steps without a wall, takes one more step once the wall is found, then
        // lets go of the axis.
        for (int i = 0; i < 50 && !walls.HasWallFront; i++)
        {
            EngineLoop.Step();
        }
        EngineLoop.Step();
        input.SetAxis(HorizontalAction, 0f);
    }

    [Fact]
    public void ThePlayerSticksOnAWallInTheAirAndWallJumpsOffIt()
    {
        Scene();
        JumpOnTheWall();
        Assert.True(states.IsStateActive(StateNames.StickOnWall));
        Vector3 onWall = player.transform.position;
        EngineLoop.Run(0.3f);
        // Equal to 2 decimals: held on the wall, the player does not slide over 0.3 s.
        Assert.Equal(onWall.y, player.transform.position.y, 2);

        Press(JumpAction);
        Assert.Equal(JumpControllerData.JumpType.WallJump, jump.CurrentJump.type);
        Assert.True(states.IsStateActive(StateNames.NormalMovement));
        // The sprite direction is expected to flip to -1, the side away from the wall.
        Assert.Equal(-1f, player.GetComponent<UturnHandler>().GetSpriteDirection());
        EngineLoop.Run(0.3f);
        // Within 0.3 s the push takes the player more than 0.5 from where it held and above that
        // height.
        Assert.True(onWall.x - player.transform.position.x > 0.5f);
        Assert.True(player.transform.position.y > onWall.y);
    }

    [Fact]
    public void TheFastMoveInputLeapsThePlayerInTheAirForItsDuration()
    {
        Scene();
        Press(JumpAction);
        float y = player.transform.position.y;

        Press(FastMoveAction);
        Assert.True(fastMove.isOnFastMove);
        Assert.True(player.transform.position.y - y > 0.5f);
        EngineLoop.Run(0.3f);
        Assert.False(fastMove.isOnFastMove);
    }

    // A row of dashes refills after a pause; at its end the cooldown refuses dashes until it is over
    [Fact]
    public void ARowOfDashesEndsInTheCooldownUnlessItRefilledInAPause()
    {
        Scene(() =>
        {
            dashData.maxDashBeforeApplyingCooldown.defaultValue = 2;
            dashData.cooldown.defaultValue = 1f;
        });
        // Dash 1 is followed by a 0.8 s pause, which the test expects to refill the row; dashes 2
        // and 3, 0.3 s apart, fill the row of 2, so dash 4, 0.3 s later, falls inside the 1 s
        // cooldown; after a 1 s pause dash 5 is allowed.
        bool[] dashed = new bool[5];
        float[] pauses = { 0.8f, 0.3f, 0.3f, 1f, 0f };
        for (int i = 0; i < dashed.Length; i++)
        {
            Press(DashAction);
            dashed[i] = dash.IsDashing;
            EngineLoop.Run(pauses[i]);
        }
        Assert.Equal(new[] { true, true, true, false, true }, dashed);
    }

    // The one air dash is spent until the player lands (dashing left, away from the wall)
    [Fact]
    public void AirDashesAreCountedAndRefilledOnTheGround()
    {
        Scene(() => dashData.directionType = DashHandlerData.DirectionType.EightDir);
        input.SetAxis(HorizontalAction, -1f);
        // Dash 1 follows a jump; dash 2, with no jump, comes while still in the air and is
        // refused; the 1.5 s after it lets the player land, so dash 3 after a new jump is allowed.
        // Holding left all along ends the player below x=-8.
        bool[] dashed = new bool[3];
        for (int i = 0; i < dashed.Length; i++)
        {
            if (i != 1)
            {
                Press(JumpAction);
                EngineLoop.Run(0.1f);
            }
            Press(DashAction);
            dashed[i] = dash.IsDashing;
            EngineLoop.Run(i == 1 ? 1.5f : 0.2f);
        }
        Assert.Equal(new[] { true, false, true }, dashed);
        Assert.True(player.transform.position.x < -8f);
    }

    // A wall jump spends no jump; after one the data may give back the double jump
    [Theory]
    [InlineData(1, false, 1)]
    [InlineData(2, false, 0)]
    [InlineData(2, true, 1)]
    public void AWallJumpLeavesTheJumpsLeft(int jumpsBefore, bool doubleJumpAfterWallJump, int jumpsAfter)
    {
        Scene(() => jumpData.canAlwaysDoubleJumpAfterAWalljump = doubleJumpAfterWallJump);
        JumpOnTheWall(jumpsBefore);
        Assert.True(states.IsStateActive(StateNames.StickOnWall));
        // Each jump before the wall uses one of the 2: one jump leaves 1, a double jump 0.
        Assert.Equal(2 - jumpsBefore, jump.AvailableJumps);

        Press(JumpAction);
        Assert.Equal(JumpControllerData.JumpType.WallJump, jump.CurrentJump.type);
        // The wall jump keeps that count, except that canAlwaysDoubleJumpAfterAWalljump turns 0
        // into 1 in the third case.
        Assert.Equal(jumpsAfter, jump.AvailableJumps);
    }

    // Only the StickOnWall state reaches the wall jump: beside a wall it does not hold, the player double jumps
    [Fact]
    public void BesideAWallNotHeldTheJumpIsTheDoubleJump()
    {
        Scene(() => stickData.behavior = StickOnWall_Data.StickBehavior.doNothing);
        JumpOnTheWall();
        // The wall check finds the wall, but with doNothing the player stays out of StickOnWall.
        Assert.True(player.GetComponent<ClassicWallCheckController>().HasWallFront);
        Assert.False(states.IsStateActive(StateNames.StickOnWall));

        Press(JumpAction);
        // Not held, the press spends the second of the 2 jumps as a double jump, leaving 0.
        Assert.Equal(JumpControllerData.JumpType.Double, jump.CurrentJump.type);
        Assert.Equal(0, jump.AvailableJumps);
    }
}
