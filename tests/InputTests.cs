using System;
using System.Collections.Generic;
using System.Reflection;
using Magic.StateMachine;
using Rewired;
using UnityEngine;
using Xunit;

public class InputTests : EngineTest
{
    const int Ground = 8, PlayerLayer = 9, HorizontalAction = 0, JumpAction = 1;

    private Player input;
    private MagicCustomController player;
    private MagicJumpHandler jump;

    // A room with Rewired's actions, the managers, a floor and the player on it, as the game's prefab is built
    private void Scene(int[] forced, params JumpSubBehavior[] subBehaviors)
    {
        EngineLoop.FrameTime = 0.02f;
        LayerMask.SetLayerName(Ground, "Ground");
        Room.GameplaySettings();
        ReInput.Clear();
        ReInput.AddAction(HorizontalAction, "Horizontal");
        ReInput.AddAction(JumpAction, "Jump");
        input = ReInput.AddPlayer("Player0");
        Room.Managers().AddComponent<MagicInputHandlerHelper>();
        Room.Camera();
        GameObject floor = new GameObject("Floor") { layer = Ground };
        floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        GameObject root = new GameObject("Player") { layer = PlayerLayer };
        root.SetActive(false);
        root.transform.position = new Vector3(0f, 0.1f, 0f);
        player = root.AddComponent<MagicCustomController>();
        player.controllerType = CustomControllerType.Player;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        GameObject colliders = new GameObject("Colliders") { layer = PlayerLayer, tag = "Player" };
        colliders.transform.SetParent(root.transform, false);
        BoxCollider2D physic = colliders.AddComponent<BoxCollider2D>();
        physic.size = new Vector2(0.8f, 1.6f);
        physic.offset = new Vector2(0f, 0.8f);
        GameObject feet = new GameObject("GroundCheck") { layer = PlayerLayer };
        feet.transform.SetParent(root.transform, false);
        CircleCollider2D feetCol = feet.AddComponent<CircleCollider2D>();
        feetCol.radius = 0.2f;
        feetCol.offset = new Vector2(0f, 0.1f);
        feetCol.isTrigger = true;
        GroundCheckData groundData = Room.Data<GroundCheckData>("GroundCheck");
        groundData.groundLayer = 1 << Ground;
        feet.AddComponent<GroundCheck>().allData.DefaultData = groundData;

        root.AddComponent<ControllerAnimation>().Animator = root.AddComponent<Animator>();
        root.AddComponent<PatternDetector>();
        root.AddComponent<ClassicWallCheckController>();
        GravityHandlerData gravityData = Room.Data<GravityHandlerData>("Gravity");
        gravityData.customGravity = 12f;
        root.AddComponent<GenericGravityHandler>().allData.DefaultData = gravityData;
        root.AddComponent<UturnHandler>().allData.DefaultData = Room.Data<UturnHandlerData>("Uturn");
        GroundControllerMovementClassic move = root.AddComponent<GroundControllerMovementClassic>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { physic };
        ControllerMovementData moveData = Room.Data<ControllerMovementData>("Move");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        moveData.speedXHandle.defaultValue = 5f;
        move.allData.DefaultData = moveData;
        move.allGroundData.DefaultData = Room.Data<GroundControllerMovementData>("GroundMove");
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = Room.Data<GenericHealthManagerData>("Health");

        root.AddComponent<UserControllableSimple>().allData.DefaultData = Room.Data<UserControllableData>("User");
        root.AddComponent<MagicInputHandler>();
        root.AddComponent<MagicInputBuffer>().allData.DefaultData = Room.Data<InputBufferData>("InputBuffer");
        StateMachine stateMachine = root.AddComponent<StateMachine>();
        stateMachine.allStates[0].stateMachine = stateMachine;
        stateMachine.initialStateTag = StateNames.NormalMovement;
        stateMachine.allStates[0].childstatesID.Add(1);
        stateMachine.allStates.Add(new NormalMovementState { tags = new List<string> { StateNames.NormalMovement }, parentStateID = 0, stateMachine = stateMachine });
        ClassicJumpControllerData jumpData = Room.Data<ClassicJumpControllerData>("Jump");
        SimpleJump simpleJump = Room.Data<SimpleJump>("SimpleJump");
        simpleJump.type = JumpControllerData.JumpType.Normal;
        simpleJump.jumpYForce = 3f;
        simpleJump.jumpMinimumDuration = 0.4f;
        simpleJump.jumpForceDuringTime = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        simpleJump.allSubBehaviors = subBehaviors;
        simpleJump.allActions = new GameAction[0];
        jumpData.allJumps = new[] { simpleJump };
        jump = root.AddComponent<MagicJumpHandler>();
        jump.allData.DefaultData = jumpData;
        if (forced != null)
        {
            root.AddComponent<ForceConstantInput>().inputToSet = forced;
        }

        // The references the prefab's inspector holds (linked in the editor, where the prefab is active)
        Component[] all = root.GetComponentsInChildren<Component>(true);
        foreach (MagicBehavior behavior in root.GetComponentsInChildren<MagicBehavior>(true))
        {
            for (Type type = behavior.GetType(); type != typeof(MagicBehavior); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    bool linked = typeof(MagicBehavior).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Rigidbody2D) || field.FieldType == typeof(Animator);
                    if (linked && field.GetValue(behavior) == null)
                    {
                        field.SetValue(behavior, Array.Find(all, c => field.FieldType.IsInstanceOfType(c)));
                    }
                }
            }
        }
        player.GetAllMagicBehaviours();
        root.SetActive(true);
        EngineLoop.Run(0.3f);
    }

    private bool PressJump(int frames)
    {
        input.SetButton(JumpAction, true);
        bool jumped = false;
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Step();
            jumped |= jump.IsJumping;
        }
        input.SetButton(JumpAction, false);
        return jumped;
    }

    [Fact]
    public void TheJumpButtonMakesThePlayerJumpFromNormalMovement()
    {
        Scene(null);
        Assert.True(player.GetComponentInChildren<GroundCheck>().IsGrounded);
        Assert.False(jump.IsJumping);

        Assert.True(PressJump(3));
        EngineLoop.Run(0.1f);
        Assert.True(player.transform.position.y > 0.3f);
    }

    // The ground state turns the player toward the horizontal input, then runs it that way
    [Fact]
    public void TheHorizontalInputTurnsThePlayerAndRunsItThatWay()
    {
        Scene(null);
        UturnHandler uturn = player.GetSpecificBehaviorOrNull<UturnHandler>();
        uturn.allData.CurrentData.alwaysDirectFlip = true;
        Assert.True(uturn.GetSpriteDirection() > 0);

        input.SetAxis(HorizontalAction, -1f);
        EngineLoop.Run(0.5f);
        Assert.True(uturn.GetSpriteDirection() < 0);
        Assert.True(player.transform.position.x < -1f);
    }

    // The zone reads at low the jump it disables at low, so it takes the press; the jump reads at none and is refused
    [Fact]
    public void AZoneThatDisablesJumpTakesThePressAndThePlayerDoesNotJump()
    {
        Scene(null);
        GameObject zone = new GameObject("Zone");
        zone.SetActive(false);
        zone.AddComponent<BoxCollider2D>().isTrigger = true;
        zone.GetComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
        InputListener listener = zone.AddComponent<InputListener>();
        listener.inputNeeded = MagicInputName.Jump;
        listener.showIcon = false;
        int pressed = 0;
        listener.toRunOnPress += user => pressed++;
        zone.SetActive(true);
        EngineLoop.Step();

        Assert.False(PressJump(3));
        Assert.Equal(1, pressed);
        Assert.Equal(JumpAction, listener.ActionNeeded);
    }

    [Fact]
    public void AHeldJumpButtonIsReadThroughTheJumpHoldTypeAndLengthensTheJump()
    {
        HoldJumpSubBehavior hold = Room.Data<HoldJumpSubBehavior>("HoldJump");
        hold.jumpMaximumDuration = 1f;
        Scene(null, hold);

        Assert.True(PressJump(10));
        Assert.True(jump.JumpExpectedDuration > 0.6f);
    }

    [Fact]
    public void ForcedInputsAreReadAsPressedUntilReset()
    {
        Scene(new[] { MagicInputName.Jump, MagicInputName.Horizontal });
        MagicInputHandler handler = player.GetComponent<MagicInputHandler>();

        Assert.True(jump.HadJumped);
        Assert.Equal(1f, handler.GenericData.Horizontal);
        Assert.True(player.transform.position.x > 0.5f);
        Assert.True(handler.GetInputValue(MagicInputName.Jump));
        handler.ResetAllInput();
        Assert.False(handler.GetInputValue(MagicInputName.Jump));
    }
}
