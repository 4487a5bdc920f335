/*
 * Lets a player glide by holding jump: during the jump window UpdateJump only raises the gliding
 * animation flag, and after the jump ends OnNotIsJumping turns real gliding on or off through
 * SetGliding with a reduced gravity ratio. Gliding needs canGlide, the double-jump ability, being
 * airborne and the held input; releasing the button or landing ends it.
 */
using UnityEngine;


/// <summary>
/// The class for the behavior of jumping while gliding
/// </summary>
[System.Serializable]
public class GlideSubBehavior : JumpSubBehavior
{
    #region Public Variables
    [Space]
    [Tooltip("If set to true, the player can glide in the air by holding jump button")]
    public bool canGlide;


    [Tooltip("The customGravity will be multiplied by this ratio during gliding")]
    public float gravityRatioDuringGliding;
    #endregion Public Variables

    #region Methods

    public override void UpdateJump(ClassicJumpHandler jumpH, SimpleJump simpleJ)
    {
        // A missing input handler counts as not holding, which ends gliding below.
        bool isInputGliding = jumpH.inputHandler && jumpH.inputHandler.GetInputValue(jumpH.JumpHoldInputID, DisabledType.none);

        // Inside the active jump only the animation is switched; gravity changes wait for
        // OnNotIsJumping.
        if (jumpH.jumpDurationTimer.IsTimerStarted() && !jumpH.jumpDurationTimer.IsElapsed() && jumpH.jumpDurationTimer.GetElapsedTime() < jumpH.JumpExpectedDuration)
        {
            if (jumpH.anim && canGlide && jumpH.IsDoubleJumpAbilityAvailable() && isInputGliding)
            {
                jumpH.anim.SetBool(AnimToHashCode.gliding, true);
            }
        }

        // Releasing the button stops gliding at any point of the jump.
        if (!isInputGliding)
        {
            if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.gliding, false);
            jumpH.SetGliding(false, gravityRatioDuringGliding);
        }
    }

    public override void OnNotIsJumping(ClassicJumpHandler jumpH, SimpleJump simplej)
    {
        if (!jumpH.movement.GetIsGrounded())
        {
            if (jumpH.IsDoubleJumpAbilityAvailable() && canGlide)
            {
                // True when the jump button is held.
                bool stop = !jumpH.inputHandler ? false : jumpH.inputHandler.GetInputValue(jumpH.JumpHoldInputID, DisabledType.none);
                if (stop)
                {
                    if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.gliding, true);
                    jumpH.SetGliding(true, gravityRatioDuringGliding);
                }
                else
                {
                    if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.gliding, false);
                    jumpH.SetGliding(false, gravityRatioDuringGliding);
                    // Releasing while airborne also ends the jump state and its timer, not just
                    // the glide.
                    jumpH.IsJumping = false;
                    jumpH.jumpDurationTimer.StopTimer();
                    if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.isJumping, false);
                }
            }
            else
            {
                if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.gliding, false);
                jumpH.SetGliding(false, gravityRatioDuringGliding);
            }
        }
        else
        {
            // Landing ends the glide.
            if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.gliding, false);
            jumpH.SetGliding(false, gravityRatioDuringGliding);
        }
    }
    #endregion Methods
}
