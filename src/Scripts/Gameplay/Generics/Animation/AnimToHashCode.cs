/*
 * Computes the integer hashes of animator parameter names once, when the class is first used, so
 * controllers can set parameters by ID instead of hashing a string on each call. Each name must
 * match the Animator's parameter exactly, case included, for its hash to find it.
 */
using UnityEngine;

// Hashes of the animator parameters that the controllers set
public static class AnimToHashCode
{
    /// <summary>
    /// Renaming a parameter in an Animator Controller requires changing its string here too, or
    /// Unity finds no parameter for the hash.
    /// </summary>
    public static readonly int attackSpeed = Animator.StringToHash("AttackSpeed");
    public static readonly int climbType = Animator.StringToHash("ClimbType");
    public static readonly int crouch = Animator.StringToHash("Crouch");
    public static readonly int desiredSpeedX = Animator.StringToHash("DesiredSpeedX");
    public static readonly int followTarget = Animator.StringToHash("FollowTarget");
    public static readonly int gliding = Animator.StringToHash("Gliding");
    public static readonly int grabCorner = Animator.StringToHash("GrabCorner");
    public static readonly int grabCornerFromClimb = Animator.StringToHash("GrabCornerFromClimb");
    public static readonly int horizontal = Animator.StringToHash("Horizontal");
    public static readonly int idleType = Animator.StringToHash("IdleType");
    public static readonly int isGrounded = Animator.StringToHash("IsGrounded");
    public static readonly int isJumping = Animator.StringToHash("IsJumping");
    public static readonly int jumpIndex = Animator.StringToHash("JumpIndex");
    public static readonly int landing = Animator.StringToHash("Landing");
    public static readonly int oneWayUp = Animator.StringToHash("OneWayUp");
    public static readonly int performJump = Animator.StringToHash("PerformJump");
    public static readonly int shoot = Animator.StringToHash("Shoot");
    public static readonly int uturn = Animator.StringToHash("Uturn");
    public static readonly int vertical = Animator.StringToHash("Vertical");
    public static readonly int waitBetweenShoot = Animator.StringToHash("WaitBetweenShoot");
    public static readonly int wallBack = Animator.StringToHash("WallBack");
    public static readonly int wallFront = Animator.StringToHash("WallFront");
    public static readonly int wallGrab = Animator.StringToHash("WallGrab");
}
