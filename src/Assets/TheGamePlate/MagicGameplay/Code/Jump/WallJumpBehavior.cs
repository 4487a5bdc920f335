/*
 * Adds a sideways push during a wall jump: each fixed step it applies the change of
 * wallJumpForceXDuringTime over the last step, scaled by wallJumpXForce and the wall direction,
 * while the jump timer runs. The force is mirrored for reversed-gravity controllers, rescaled for
 * the frame and physics step, and flattened along the ground when grounded.
 */
using UnityEngine;

public class WallJumpSubBehavior : JumpSubBehavior
{
    #region Public Variables
    [Tooltip("The X force applied during jump after wall Jump")]
    public float wallJumpXForce;

    [Tooltip("The X wall Jump force applied to the controller will be multiplied by the curve depending on time. 0 is begening of jump, 1 is end")]
    public AnimationCurve wallJumpForceXDuringTime;

    #endregion Public Variables

    #region Methods
    public override void UpdateJump(ClassicJumpHandler jumpH, SimpleJump simplej)
    {
        if (jumpH.jumpDurationTimer.IsTimerStarted() && !jumpH.jumpDurationTimer.IsElapsed()
            && jumpH.jumpDurationTimer.GetElapsedTime() < jumpH.JumpExpectedDuration)
        {
            float directionRatioWall = 1f;
            float durationRatio = jumpH.jumpDurationTimer.GetElapsedTime() / jumpH.jumpDurationTimer.GetTotaltime();
            // Using the difference of the curve between now and one step ago, divided by the step,
            // applies the curve's rate, so the total push follows the curve's rise from its value
            // at 0 to 1.
            var force = new Vector2(directionRatioWall * jumpH.JumpWallDirection * this.wallJumpXForce * (wallJumpForceXDuringTime.Evaluate(durationRatio)
                - wallJumpForceXDuringTime.Evaluate((jumpH.jumpDurationTimer.GetElapsedTime() - Time.fixedDeltaTime) / jumpH.jumpDurationTimer.GetTotaltime())) * (1 / Time.fixedDeltaTime), 0);

            //Inversion of wall jump when reverted controller
            force = ReverseGravitySpecialRule.reversedControllers.Contains(jumpH.controller) && SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule) ? (Vector2)(Quaternion.Euler(0, 0, 180) * force) : force;

            // The mirroring above rotates the force 180 degrees when reverse gravity is active for
            // this controller; this line scales it by frame time over fixed step.
            force *= Time.deltaTime / Time.fixedDeltaTime;
            force *= jumpH.AllJumpRatio;

            float stepRatio = 1f / (Time.fixedDeltaTime / 0.02f);
            float stepCompensation = (1f - stepRatio) * 0.5f;
            // Example: a fixed step of 0.02 gives factor 1; 0.01 gives stepRatio 2, compensation
            // -0.5, factor 1.5.
            force *= stepRatio + stepCompensation;

            // On the ground a force with a downward part is projected onto the surface tangent,
            // the cross of up and forward, so it cannot push into the floor.
            if (jumpH.movement.GetIsGrounded() && (Vector2.Dot(force, jumpH.controller.Transform.up) < 0))
            {
                Vector2 first = Vector3.Cross(jumpH.controller.Transform.up, Vector3.forward);
                force = Vector3.Project(force, first);
            }

            jumpH.movement.AddMovement(force);
        }
    }

    public override void OnNotIsJumping(ClassicJumpHandler jumpH, SimpleJump simplej)
    {
        //empty
    } 

    #endregion Methods
}
