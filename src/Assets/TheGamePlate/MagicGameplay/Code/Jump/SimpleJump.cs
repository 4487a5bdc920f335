using UnityEngine;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

/// <summary>
/// Class that supports the jumpheight, jumpDuration and jump input values and call all the jump behavior depending on the current state of the jump
/// </summary>
/// 
[System.Serializable]
public class SimpleJump : JumpControllerData.JumpValues
{
    #region variables
    public JumpSubBehavior[] allSubBehaviors;
    public GameAction[] allActions;

    private float onRoofTimer = 0.0f;
    private bool isInit = false;
    #endregion variables
    /// <summary>
    /// Call all the jump behavior depending on the Jump state for each jump frame
    /// </summary>

    #region Methods
    public virtual void OnNotIsJumping(ClassicJumpHandler jumpH)
    {
        for (int i = 0; i < allSubBehaviors.Length; i++)
        {
            // Runs every sub-behavior without checking IsActive.
            allSubBehaviors[i].OnNotIsJumping(jumpH, this);
        }
    }

    /// <summary>
    /// Launch all things to do at the begining of a Jump
    /// </summary>
    public virtual void OnBeginJump(ClassicJumpHandler jumpH)
    {
        for (int i = 0; i < allActions.Length; i++)
        {
            // Null actions are skipped.
            if (allActions[i])
            {
                allActions[i].Action(jumpH);
            }
        }
        onRoofTimer = 0.0f;
        // Clearing isInit makes the next physics step restart the duration timer.
        isInit = false;
    }

    /// <summary>
    /// Launch FixedUpdate Physics jump behavior
    /// </summary>
    public virtual void FixedUpdateJump(ClassicJumpHandler jumpH)
    {
        for (int i = 0; i < allSubBehaviors.Length; i++)
        {
            if (allSubBehaviors[i].IsActive(jumpH.controller))
            {
                allSubBehaviors[i].UpdateJump(jumpH, this);
            }
        }

        // Continues only while the timer runs, is before the expected end, and roof contact is
        // below durationRoofBeforeStop. Otherwise the jump ends.
        if (jumpH.jumpDurationTimer.IsTimerStarted() && jumpH.jumpDurationTimer.GetElapsedTime() < jumpH.JumpExpectedDuration
            && onRoofTimer < durationRoofBeforeStop)
        {
            if (!isInit)
            {
                isInit = true;
                // Elapsed time then counts from the first step that applies force.
                jumpH.jumpDurationTimer.ResetElapsedTime();
            }

            float jumpDurationRatio = jumpH.jumpDurationTimer.GetElapsedTime() / jumpH.JumpExpectedDuration;

            // Force is added only below max vertical speed. Velocity is clamped below in either
            // case.
            if (Mathf.Abs(jumpH.movement.Velocity.y) < Mathf.Abs(jumpH.movement.allData.CurrentData.maxSpeedY))
            {
                // One step scaled by expected/max duration. For example, 0.02 * (0.5 / 1) = 0.01.
                float elapsedTime = Time.fixedDeltaTime * (jumpH.JumpExpectedDuration / jumpH.JumpMaxDuration);
                float prevJumpDurationRatio = (jumpH.jumpDurationTimer.GetElapsedTime() - elapsedTime) / jumpH.JumpExpectedDuration;

                // The curve gain since the previous step. Summed over the jump, it equals the
                // curve's total rise times jumpYForce.
                float jumpForceRatio = jumpForceDuringTime.Evaluate(jumpDurationRatio) - jumpForceDuringTime.Evaluate(prevJumpDurationRatio);

            
                var force = new Vector2(0, jumpYForce * jumpForceRatio * (1 / Time.fixedDeltaTime));
                if (jumpH.controller.transform.localScale.y < 0)
                {
                    // A negative Y scale flips the jump direction.
                    force.y *= -1;
                }
                force *= jumpH.AllJumpRatio;

                // The factor works out to (1 + 0.02/step) / 2. A 0.02 step gives 1, and a 0.01
                // step gives 1.5.
                float stepRatio = 1f / (Time.fixedDeltaTime / 0.02f);
                float stepCompensation = (1f - stepRatio) * 0.5f;
                force *= stepRatio + stepCompensation;


                //Attention, si on teleporte le perso qui a une vitesse très etlevée, il peut rester dans le "ground" et bloquer les input, ce qui est résolu par ce bout de code
                if (jumpH.movement.GetIsGrounded() && (!ReverseGravitySpecialRule.reversedControllers.Contains(jumpH.controller) || !SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule)) && Vector2.Dot(force, jumpH.controller.Transform.up) < 0)
                {
                    // Projects onto the surface tangent (up × forward), removing the part that
                    // pushes into the ground.
                    Vector2 first = Vector3.Cross(jumpH.controller.Transform.up, Vector3.forward);
                    force = Vector3.Project(force, first);
                }

                if(jumpH.patternDetector && jumpH.patternDetector.IsHeadHittingRoof(0.3f, 0f))
                {
                    // Under a roof, upward force is dropped and the time counts toward
                    // durationRoofBeforeStop.
                    force.y = Mathf.Min(0, force.y);
                    onRoofTimer += Time.fixedDeltaTime;
                }

                jumpH.movement.AddMovement(force);
            
            }

            // Vertical speed is clamped every step of an active jump.
            jumpH.movement.Velocity = new Vector2(jumpH.movement.Velocity.x, Mathf.Clamp(jumpH.movement.Velocity.y, -jumpH.movement.allData.CurrentData.maxSpeedY, jumpH.movement.allData.CurrentData.maxSpeedY));
        }
        else
        {
            // Ends the jump and stops the timer so it is not resumed.
            jumpH.IsJumping = false;
            jumpH.jumpDurationTimer.StopTimer();
            if (jumpH.anim) jumpH.anim.SetBool(AnimToHashCode.isJumping, false);
        }

       
    }

    #endregion Methods

    public void JumpSubBehaviorCreatorWindow()
    {
    }
}
