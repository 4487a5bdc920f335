/*
 * Settings for one wall-stick profile. They cover which StickBehavior applies, the wall-height
 * limits for sticky and auto-leave walls, the timings and speeds for falling, fast falling and
 * climbing, the input thresholds, and the action groups for moving down or up.
 */
using Magic;
using UnityEngine;

public class StickOnWall_Data : GameData
{
    public enum StickBehavior { alwaysStick, stickAndFallNoInput, stickOnInputThenSlide, climbWalls, doNothing, enemy}
    
    /// <summary>
    /// Defaults to sticking and then falling without input; the helper checks below each compare
    /// this one field against a single enum value.
    /// </summary>
    public StickBehavior behavior = StickBehavior.stickAndFallNoInput;
    public bool OnlyStickOnWallIfStickInDirectionOfWall = false;
    
    [Space] [Header("Dana's Change")]
    public bool deniedStartStickOnWallInDamageTrigger = false;
    
    public bool unstickyWallAtLowHeight = false;
    /// <summary>
    /// Only meaningful when unstickyWallAtLowHeight is set; the high-height and auto-leave sizes
    /// pair with their own flags in the same way.
    /// </summary>
    public int sizeOfWallLowHeight;
    
    public bool unstickyWallAtHighHeight = false;
    public int sizeOfWallHighHeight;
    
    public bool autoLeaveWallAtLowHeight;
    public int sizeOfWallAutoLeave;
    

    public bool canFastFall;
    public bool canClimbFromGrounded = true;
    public float timeBeforeFall = 1;
    public float fallSpeed = 10;
    public float noStickOnWallOnExit = 0.15f;
    public float fallSpeedFastFall = 40;
    public float fastFallYStickVal = -0.7f;
    public float climbSpeed = 40;
    public float minimumTime = 0.2f;
    public float minimumYValToStick = -2;
    public float verticalInputNeededToExit = -0.2f;

    [Space, Header("GameAction")]
    public UpdatableGameActionGroup toDoOnGoingDown;
    public UpdatableGameActionGroup toDoOnGoingUp;

    /// <summary>
    /// True only for climbWalls; DoNothing and Enemy follow the same pattern for doNothing and
    /// enemy.
    /// </summary>
    bool CanClimb()
    {
        return behavior == StickBehavior.climbWalls;
    }

    bool DoNothing()
    {
        return behavior == StickBehavior.doNothing;
    }

    bool Enemy()
    {
        return behavior == StickBehavior.enemy;
    }
}
