/*
 * Tuning for jumps: the list of jumps, the wall-jump rules, and the limits for refusing a jump in
 * coyote time when the input points down, or too soon after climbing.
 */
using UnityEngine;

public class ClassicJumpControllerData : JumpControllerData
{
    public SimpleJump[] allJumps;
    public bool WallJumpConsumeAJump;
    public bool canAlwaysDoubleJumpAfterAWalljump;
    [Space]
    [Header("Robin's change")]
    [Tooltip("If true, when you've just left a platform and have a negative y input, your jump is denied")]
    public bool deniedJumpWhenInputDownAndCoyoteTime ;   
    public float canJumpAfterNotGrounded = 0.1f;
    [Tooltip("Player needs to be in a jump state for at least timeSinceInClimbStateMinToAllowJump before being allowed to jump again")]
    public float timeSinceInClimbStateMinToAllowJump;
    /// <summary>
    /// For example, a y input of -0.8 is below -0.6 and counts as down.
    /// </summary>
    [Tooltip("amount of input to denied (if input < downDirectionY then jump denied")]
    public float downDirectionY = -0.6f;
    public float upDelta = 1.2f;
    public float sideTolerance = 0.2f;
    public float translateByFrame = 0.2f;
}
