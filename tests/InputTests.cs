/*
 * Drives the player through Rewired input in a built scene: jumping, running and turning, an input
 * zone that takes the jump, a held jump and forced inputs. Scene sets the test's input player,
 * controller and jump handler, then lets 0.3 s pass so the player lands. PressJump holds the jump
 * button for a number of steps and reports whether any step saw a jump.
 */
using Rewired;
using UnityEngine;
using Xunit;

public class InputTests : EngineTest
{
    /// <summary>
    /// The action ids match the order the names are given to Room.InputScene: Horizontal 0, Jump 1.
    /// </summary>
    const int Ground = Room.Ground, HorizontalAction = 0, JumpAction = 1;

    private Player input;
    private MagicCustomController player;
    private MagicJumpHandler jump;

    // A room with Rewired's actions, the managers, a floor and the player on it, as the game's prefab is built
    private void Scene(int[] forced, params JumpSubBehavior[] subBehaviors)
    {
        input = Room.InputScene("Horizontal", "Jump");
        GameObject floor = new GameObject("Floor") { layer = Ground };
        // A floor 1 high centered at y = −0.5 has its top at y = 0, just under the player placed
        // at 0.1.
        floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        player = Room.GroundPlayer(new Vector2(0f, 0.1f), subBehaviors);
        jump = player.GetComponent<MagicJumpHandler>();
        if (forced != null)
        {
            player.gameObject.AddComponent<ForceConstantInput>().inputToSet = forced;
        }
        Room.LinkAsTheEditorDid(player.gameObject);
        // Behaviors are collected before activation, and the 0.3 s run lets the player settle on
        // the floor before a test reads it.
        player.GetAllMagicBehaviours();
        player.gameObject.SetActive(true);
        EngineLoop.Run(0.3f);
    }

    private bool PressJump(int frames)
    {
        input.SetButton(JumpAction, true);
        bool jumped = false;
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Step();
            // IsJumping is OR-ed over the steps, so a jump seen on any frame counts even if it has
            // ended by the last.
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
        // A tenth of a second after the press the player is above y = 0.3.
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
        // x < −1 after 0.5 s shows the player ran left and did not only turn.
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
        // Over three held frames the listener fires once, and ActionNeeded is the jump action's
        // id, 1.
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
        // Holding for 10 steps stretches the expected jump past 0.6 s of the 1 s maximum.
        Assert.True(jump.JumpExpectedDuration > 0.6f);
    }

    [Fact]
    public void ForcedInputsAreReadAsPressedUntilReset()
    {
        Scene(new[] { MagicInputName.Jump, MagicInputName.Horizontal });
        MagicInputHandler handler = player.GetComponent<MagicInputHandler>();

        // The forced jump and rightward input acted during the 0.3 s setup: a jump happened and
        // the player moved past x = 0.5.
        Assert.True(jump.HadJumped);
        Assert.Equal(1f, handler.GenericData.Horizontal);
        Assert.True(player.transform.position.x > 0.5f);
        Assert.True(handler.GetInputValue(MagicInputName.Jump));
        // Until ResetAllInput the forced jump reads as pressed.
        handler.ResetAllInput();
        Assert.False(handler.GetInputValue(MagicInputName.Jump));
    }
}
