/*
 * Tests ground movement, teleports, gliding, landing actions and one-way platforms, plus enemy
 * movement: waves, following, homing and animated u-turns. Most tests start from GroundPlayer,
 * which builds a floor and a player and lets a callback add parts and states before the player is
 * linked and woken. It then runs 0.3 seconds so the player lands. Enemies and movers are built the
 * same way: inactive, given their data, linked, and then activated. After that EngineLoop advances
 * time, and the tests check positions, states and flags.
 */
using System;
using Magic.StateMachine;
using Rewired;
using UnityEngine;
using Xunit;

public class MovementTests : EngineTest
{
    /// <summary>
    /// JumpAction indexes the jump button; Jump is the second of the names given to Room.InputScene
    /// in GroundPlayer.
    /// </summary>
    const int Ground = Room.Ground, JumpAction = 1;

    private Player input;
    private MagicCustomController player;
    private MagicJumpHandler jump;

    // A room with a floor and the game's ground player on it, its prefab built as in InputTests; extra adds parts before it wakes
    private GameObject GroundPlayer(Action<GameObject, StateMachine> extra = null, params JumpSubBehavior[] subBehaviors)
    {
        input = Room.InputScene("Horizontal", "Jump");
        GameObject floor = new GameObject("Floor") { layer = Ground };
        // The 40 by 1 floor is centred at y -0.5, so its top is at y 0 and the player placed at y
        // 0.1 has 0.1 to drop.
        floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        player = Room.GroundPlayer(new Vector2(0f, 0.1f), subBehaviors);
        GameObject root = player.gameObject;
        jump = root.GetComponent<MagicJumpHandler>();
        root.AddComponent<OneWayColliderHandler>();
        // The callback runs before Link and SetActive, so whatever it adds is gathered and woken
        // with the rest. States go on the player's own StateMachine, which is passed as the second
        // argument.
        extra?.Invoke(root, root.GetComponent<StateMachine>());
        Link(root);
        root.SetActive(true);
        EngineLoop.Run(0.3f);
        return root;
    }

    // Linked as the editor did, its behaviors gathered
    private static void Link(GameObject root)
    {
        Room.LinkAsTheEditorDid(root);
        root.GetComponent<MagicCustomController>().GetAllMagicBehaviours();
    }

    private TeleportMoveHandler Teleporter()
    {
        TeleportMoveHandler teleport = null;
        // The handler and its Teleport state are added inside the callback, so they exist before
        // linking. The lambda writes the captured local, which is read after GroundPlayer returns.
        GroundPlayer((root, machine) =>
        {
            teleport = root.AddComponent<TeleportMoveHandler>();
            TeleportMoveData data = Room.Data<TeleportMoveData>("Teleport");
            // Two 0.2 second transitions and a 0.2 second respawn make up the default timing.
            // Against this, the teleport tests expect the move to be over by 0.6 seconds.
            data.transitionDuration = new Vector2(0.2f, 0.2f);
            data.respawnDuration = 0.2f;
            data.canReceiveDamage = true;
            teleport.allData.DefaultData = data;
            Room.AddState(machine, new TeleportState(), StateNames.Teleport);
        });
        return teleport;
    }

    [Fact]
    public void AStartedTeleportMovesTheControllerThroughItsStateAndGivesBackTheOldState()
    {
        TeleportMoveHandler teleport = Teleporter();
        StateMachine machine = player.GetComponent<StateMachine>();

        // A null flag picks the default data. At 0.1 seconds the machine is in Teleport and the
        // player has not yet left the origin. By 0.6 seconds it stands at x 6 to one decimal
        // place, with NormalMovement as the lowest active state.
        teleport.DoTeleport(new Vector3(6f, 0.1f, 0f), null);
        EngineLoop.Run(0.1f);
        Assert.True(machine.IsStateActive(StateNames.Teleport));
        Assert.True(player.transform.position.x < 1f);
        EngineLoop.Run(0.5f);
        Assert.Equal(6f, player.transform.position.x, 1);
        Assert.Equal(StateNames.NormalMovement, machine.GetLowestActiveStateTag());
    }

    [Fact]
    public void AHeldJumpGlidesOnceTheJumpIsOver()
    {
        GlideSubBehavior glide = Room.Data<GlideSubBehavior>("Glide");
        glide.canGlide = true;
        glide.gravityRatioDuringGliding = 0.2f;
        // The glide sub-behavior, which keeps 0.2 of gravity, goes to Room.GroundPlayer. With jump
        // held, the player is still jumping without gliding at 0.3 seconds and gliding at 0.6. It
        // stops gliding within 0.1 seconds of release.
        GroundPlayer(null, glide);

        input.SetButton(JumpAction, true);
        EngineLoop.Run(0.3f);
        Assert.True(jump.IsJumping);
        Assert.False(jump.Gliding);
        EngineLoop.Run(0.3f);
        Assert.True(jump.Gliding);
        input.SetButton(JumpAction, false);
        EngineLoop.Run(0.1f);
        Assert.False(jump.Gliding);
    }

    // Actions launched in the air run once the controller has been on the ground for their delay
    [Fact]
    public void ActionsOnTouchingGroundRunOnceTheDelayAfterTheLanding()
    {
        GroundPlayer();
        GameActionTests.Probe probe = Room.Data<GameActionTests.Probe>("Probe");
        ApplyGameActionsOnTouchingGround onLanding = Room.Data<ApplyGameActionsOnTouchingGround>("OnLanding");
        // The probe records each caller, so its count shows how many times the action ran.
        onLanding.actions = new GameAction[] { probe };
        onLanding.delay = 0.2f;

        input.SetButton(JumpAction, true);
        EngineLoop.Run(0.1f);
        input.SetButton(JumpAction, false);
        // The landing actions are launched 0.1 seconds into a jump, while the player is airborne,
        // and nothing has run 0.1 seconds later. Within the next 2 seconds the player lands and
        // the 0.2 second delay passes. The probe then has exactly one caller: one run in total,
        // not one per grounded frame.
        onLanding.Launch(jump);
        EngineLoop.Run(0.1f);
        Assert.Empty(probe.callers);
        EngineLoop.Run(2f);

        Assert.Single(probe.callers);
    }

    // A one-way platform of the ground layer, as the tilemap's platforms are made
    private static BoxCollider2D OneWay(float y)
    {
        // The OneWay tag, the PlatformEffector2D and usedByEffector make the 4 by 0.2 box
        // one-sided. The Ground layer lets the feet count it as ground.
        GameObject platform = new GameObject("OneWay") { layer = Ground, tag = "OneWay" };
        platform.AddComponent<PlatformEffector2D>();
        BoxCollider2D col = platform.AddComponent<BoxCollider2D>();
        col.size = new Vector2(4f, 0.2f);
        col.usedByEffector = true;
        platform.transform.position = new Vector3(0f, y, 0f);
        return col;
    }

    [Fact]
    public void AJumpPassesUpThroughAOneWayPlatformThatIsGroundComingDown()
    {
        GroundPlayer();
        BoxCollider2D platform = OneWay(2.2f);
        Collider2D physic = player.GetComponent<GroundControllerMovementClassic>().physicColComps[0];
        OneWayColliderHandler oneWay = player.GetComponent<OneWayColliderHandler>();

        input.SetButton(JumpAction, true);
        bool passing = false;
        // The flags are OR-ed across 15 frames because the exact frame is not fixed. Going up, the
        // handler must list the platform as passed through at some frame.
        for (int i = 0; i < 15; i++)
        {
            EngineLoop.Step();
            passing |= oneWay.ContainsCol(platform);
        }
        input.SetButton(JumpAction, false);
        Assert.True(passing);

        // Coming down, the feet meet it as ground (the stand-in has no collision to hold the body on it)
        GroundCheck feet = player.GetComponentInChildren<GroundCheck>();
        bool onOneWay = false;
        for (int i = 0; i < 15; i++)
        {
            EngineLoop.Step();
            // Falling back, the feet must at some frame report being grounded on a one-way
            // collider.
            onOneWay |= feet.IsGrounded && feet.IsOnOneWay;
        }
        Assert.True(onOneWay);
        // By then the handler has lifted the ignore between the platform and the body's physics
        // collider, so the platform blocks from above again.
        Assert.False(Physics2D.GetIgnoreCollision(platform, physic));
    }

    [Fact]
    public void TwoDirectionMovementWavesAcrossItsDirection()
    {
        // There is no ground player here, so the managers are set up directly.
        Room.Managers();
        GameObject root = new GameObject("Wave");
        root.SetActive(false);
        // The mover is a GPE with no gravity and a base speed of 2 along x. Across x, the 100
        // amplitude follows a linear curve over a 0.5 second duration, with ReverseLoop as the
        // end-of-duration mode.
        root.AddComponent<MagicCustomController>().controllerType = CustomControllerType.GPE;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        TwoDirectionMovementBehaviour move = root.AddComponent<TwoDirectionMovementBehaviour>();
        move.rotationHandler = root.transform;
        ControllerMovementData moveData = Room.Data<ControllerMovementData>("Move");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        moveData.speedXHandle.defaultValue = 2f;
        move.allData.DefaultData = moveData;
        move.allOneDirData.DefaultData = Room.Data<OneDirectionMovementData>("OneDir");
        TwoDirectionMovementData wave = Room.Data<TwoDirectionMovementData>("TwoDir");
        wave.maxDuration = 0.5f;
        wave.amplitude = 100f;
        wave.endDurationMovement = OneDirectionMovementData.EndDurationMovement.ReverseLoop;
        wave.curveMove = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        move.allTwoDirData.DefaultData = wave;
        Link(root);
        root.SetActive(true);

        // After the first 0.5 seconds it has risen above y 0.5. After the next 0.5 seconds it has
        // moved past x 1 and come down more than 0.5 below that top.
        EngineLoop.Run(0.5f);
        float top = root.transform.position.y;
        EngineLoop.Run(0.5f);
        Assert.True(root.transform.position.x > 1f);
        Assert.True(top > 0.5f);
        Assert.True(root.transform.position.y < top - 0.5f);
    }

    // An enemy that sees the player everywhere and follows it with the given behaviour, as the follower prefabs are built
    private T Follower<T>(float x, Action<T> data) where T : FollowPlayerWithInit
    {
        // The follower is built inactive at height 0.1, level with the player, and its data
        // callback runs before linking. Omniscient detection lets it find the player anywhere.
        GameObject root = new GameObject("Follower");
        root.SetActive(false);
        root.transform.position = new Vector3(x, 0.1f, 0f);
        root.AddComponent<MagicCustomController>().controllerType = CustomControllerType.Enemy;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BaseControllerMovement move = root.AddComponent<BaseControllerMovement>();
        move.rotationHandler = root.transform;
        ControllerMovementData moveData = Room.Data<ControllerMovementData>("FollowMove");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        move.allData.DefaultData = moveData;
        // The follower's animator goes through ControllerAnimation, and the u-turn test checks its
        // state by name.
        root.AddComponent<ControllerAnimation>().Animator = root.AddComponent<Animator>();
        root.AddComponent<UturnHandler>().allData.DefaultData = Room.Data<UturnHandlerData>("FollowUturn");
        PlayerDetectorData detect = Room.Data<PlayerDetectorData>("Detector");
        detect.detectionType = PlayerDetectorData.DetectionType.Omniscient;
        root.AddComponent<PlayerDetectorBehavior>().allData.DefaultData = detect;
        T follow = root.AddComponent<T>();
        data(follow);
        Link(root);
        root.SetActive(true);
        return follow;
    }

    [Fact]
    public void SimpleFollowPlayerBehaviorFollowsThePlayer()
    {
        GroundPlayer();
        // Starting 6 units to the left, the follower must be within 1 unit of the player along x
        // after one second.
        SimpleFollowPlayerBehavior follow = Follower<SimpleFollowPlayerBehavior>(-6f, f => f.allData.DefaultData = Room.Data<SimpleFollowPlayerData>("SimpleFollow"));
        EngineLoop.Run(1f);
        Assert.True(Mathf.Abs(follow.transform.position.x - player.transform.position.x) < 1f);
    }

    [Fact]
    public void FollowPlayerBehaviorFollowsThePlayer()
    {
        GroundPlayer();
        FollowPlayerData data = Room.Data<FollowPlayerData>("Follow");
        data.doAlwaysMove = false;
        FollowPlayerBehavior follow = Follower<FollowPlayerBehavior>(-6f, f => f.allData.DefaultData = data);
        EngineLoop.Run(2f);
        // With doAlwaysMove off, after two seconds it is expected between x -1.5 and 0, on its own
        // side of the player without going past. Its height must match to zero decimals.
        Assert.InRange(follow.transform.position.x, -1.5f, 0f);
        Assert.Equal(player.transform.position.y, follow.transform.position.y, 0);
    }

    // A homing projectile launched away from the player turns round and closes on it
    [Fact]
    public void FollowTargetMovementBehaviourHomesOntoThePlayer()
    {
        GroundPlayer();
        GameObject root = new GameObject("Homing");
        root.SetActive(false);
        root.transform.position = new Vector3(-4f, 3f, 0f);
        // Rotated 180 degrees about z at (-4, 3), it starts facing -x. At speed 4 with a slerp
        // magnitude of 5, it must come within 1 unit in three seconds.
        root.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        root.AddComponent<MagicCustomController>().controllerType = CustomControllerType.Enemy;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        FollowTargetMovementBehaviour homing = root.AddComponent<FollowTargetMovementBehaviour>();
        homing.rotationHandler = root.transform;
        ControllerMovementData moveData = Room.Data<ControllerMovementData>("HomingMove");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        moveData.speedXHandle.defaultValue = 4f;
        homing.allData.DefaultData = moveData;
        FollowTargetMovementData data = Room.Data<FollowTargetMovementData>("Homing");
        data.targetSelection = FollowTargetMovementData.TargetSelectionType.Player;
        data.slerpMagnitude = 5f;
        homing.allFollowData.DefaultData = data;
        Link(root);
        root.SetActive(true);
        EngineLoop.Run(3f);
        Assert.True(Vector2.Distance(root.transform.position, player.transform.position) < 1f);
    }

    // The follower behind the player's back turns through the clip, whose event flips it
    [Fact]
    public void AnAnimatedUturnCompletesOnTheClipsFlipEvent()
    {
        GroundPlayer();
        // Placed at x 6 with the player at 0, it faces away from the player. At 0.2 seconds the
        // u-turn has begun: the animator plays IdleToUturn and the sprite direction is still 1.
        SimpleFollowPlayerBehavior follow = Follower<SimpleFollowPlayerBehavior>(6f, f => f.allData.DefaultData = Room.Data<SimpleFollowPlayerData>("SimpleFollow"));
        UturnHandler uturn = follow.GetComponent<UturnHandler>();
        Animator animator = follow.GetComponent<Animator>();
        EngineLoop.Run(0.2f);
        Assert.True(uturn.IsPerformingUturn());
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("IdleToUturn"));
        Assert.Equal(1f, uturn.GetSpriteDirection());

        // SendMessage calls FlipCharacter on the components of the animator's object, as the
        // clip's event would. Only after this is the direction -1 and the u-turn over.
        animator.gameObject.SendMessage("FlipCharacter");
        Assert.Equal(-1f, uturn.GetSpriteDirection());
        Assert.False(uturn.IsPerformingUturn());
    }

    // The rules the jobs rest on. Teleport arrival: it reappears facing the side it was forced to
    [Fact]
    public void ATeleportReappearsFacingTheForcedDirection()
    {
        TeleportMoveHandler teleport = Teleporter();
        UturnHandler uturn = player.GetComponent<UturnHandler>();
        Assert.Equal(1f, uturn.GetSpriteDirection());

        // The third argument forces direction -1. At 0.3 seconds the player stands at x -4 facing
        // left, where it faced 1 before.
        teleport.DoTeleport(new Vector3(-4f, 0.1f, 0f), null, -1);
        EngineLoop.Run(0.3f);
        Assert.Equal(-4f, player.transform.position.x, 1);
        Assert.Equal(-1f, uturn.GetSpriteDirection());
    }

    // A teleport of a given type reappears for the time of its own data
    [Fact]
    public void ATeleportOfAGivenTypeReappearsForItsOwnTime()
    {
        TeleportMoveHandler teleport = Teleporter();
        StateMachine machine = player.GetComponent<StateMachine>();
        Flag slow = Room.Flag("FLAG_TELEPORT_SLOW");
        TeleportMoveData slowData = Room.Data<TeleportMoveData>("SlowTeleport");
        slowData.transitionDuration = new Vector2(0.2f, 0.2f);
        slowData.respawnDuration = 1f;
        slowData.canReceiveDamage = true;
        // This couple ties the slow flag to the data with a 1 second respawn. Passing the flag to
        // DoTeleport picks that data over the default 0.2.
        teleport.allData.flagToDataCouples = new[] { new TeleportMoveHandler.TeleportMoveDataCouple { flag = slow, data = slowData } };

        teleport.DoTeleport(new Vector3(6f, 0.1f, 0f), slow);
        // At 0.6 seconds the player is at x 6 but still in Teleport, whereas the default data ends
        // by then. By 1.4 seconds the longer respawn is over and NormalMovement is back.
        EngineLoop.Run(0.6f);
        Assert.Equal(6f, player.transform.position.x, 1);
        Assert.True(machine.IsStateActive(StateNames.Teleport));
        EngineLoop.Run(0.8f);
        Assert.Equal(StateNames.NormalMovement, machine.GetLowestActiveStateTag());
    }
}
