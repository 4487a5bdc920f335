/*
 * Extends a jump while the jump button is held: each update sets the handler's maximum duration
 * and, near the end of the expected duration, pushes that duration up by two fixed steps, capped
 * at jumpMaximumDuration.
 */
using UnityEngine;


[System.Serializable]
/// <summary>
/// A behavior that make its user jump higher if the jump input is continued while jumping
/// </summary>
public class HoldJumpSubBehavior : JumpSubBehavior
{
    #region Public variables
    [Tooltip("Player can increase jump duration by holding jump button. The jump will last at maximum this time in second. ")]
    public float jumpMaximumDuration;
    #endregion
    #region Methods
    public override void UpdateJump(ClassicJumpHandler jumpH, SimpleJump simpleJ)
    {
        jumpH.JumpMaxDuration = jumpMaximumDuration;
        // Example: with a fixed step of 0.02 the window is 1 second around the expected end;
        // expected 0.3 and max 0.5 reach 0.5 after five held updates adding 0.04 each.
        if (jumpH.inputHandler && jumpH.inputHandler.GetInputValue(jumpH.JumpHoldInputID, DisabledType.none) && System.Math.Abs(jumpH.jumpDurationTimer.GetElapsedTime() - jumpH.JumpExpectedDuration) < Time.fixedDeltaTime * 50f)
        {
            jumpH.JumpExpectedDuration += Time.fixedDeltaTime * 2f;
            jumpH.JumpExpectedDuration = Mathf.Min(jumpH.JumpExpectedDuration, this.jumpMaximumDuration);
        }
    } 

    public override void OnNotIsJumping(ClassicJumpHandler jumpH, SimpleJump simplej)
    {
        //Empty
    }
    #endregion Methods
}
