/*
 * Drives a character's jumps from flag-selected data assets. Jump input goes into an input buffer,
 * and HandleShouldJumpOrWallJump consumes it to pick a wall jump, a double jump or a normal jump.
 * PerformJump then starts the chosen SimpleJump, sets the animator, restarts the duration timer
 * and spends a jump. Each fixed step advances the active jump and, while HadJumped holds, nudges
 * the character past ceiling corners. Landing refills jumps through the ground check's
 * OnTouchGround event, and leaving the ground starts a coyote window that may remove one jump.
 */
using Magic;
using Magic.Helpers;
using Magic.StateMachine;
using CYVATRA_ExtensionsMethods;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Makes Unity run this component's messages before components left at the default order 0.
/// </summary>
[DefaultExecutionOrder(-1)]
public abstract class ClassicJumpHandler : JumpController, IOnEnable, IOnAwake, IFlagable, IOnDisable
{
    /// <summary>
    /// Holds one ClassicJumpControllerData per flag set. CurrentData is the asset in use and is
    /// swapped by SetThisFlags; nearly every method reads its jump settings from it.
    /// </summary>
    public ClassicJumpFlagToData allData = new ClassicJumpFlagToData();

    [Serializable]
    public class ClassicJumpCouple : FlagDataCouple<ClassicJumpControllerData>
    {
		
    }

    [Serializable] public class ClassicJumpFlagToData : FlagToDataList<ClassicJumpControllerData,ClassicJumpCouple>
    {
    }
    #region Declaration

    [TabGroup("Components"), Required] public ControllerMovement movement;
    [TabGroup("Components"), Required] public GroundCheck groundCheck;
    [TabGroup("Components"), Required] public GenericInputHandler inputHandler;
    [TabGroup("Components"), Required] public InputBuffer inputBuffer;
    [TabGroup("Components"), Required] public ControllerAnimation anim;
    [TabGroup("Components"), Required] public GenericGravityHandler gravH;
    [TabGroup("Components"), Required] public PatternDetector patternDetector;
    [TabGroup("Components"), Required] public ShootTargetManager shootTarget;
    [TabGroup("Components"), Required] public IkBonesController ikBones;
    [TabGroup("Components"), Required] public StickOnWallHandler stickOnWallHandler;

    #region Jump Properies

    /// <summary>
    /// Written only through the IsJumping setter, so the zero-gravity modifier stays in step with
    /// it.
    /// </summary>
    private bool isJumping;
    public bool CanJump { get; set; } = true;
    /// <summary>
    /// Raw count of jumps left. AvailableJumps reports 0 while CanJump is false, but this stored
    /// value is left untouched.
    /// </summary>
    private int availableJumps;
    public abstract int JumpInputID { get; }
    public abstract int JumpHoldInputID { get; }
    public abstract int HorizontalInputId { get; }
    public abstract bool IsJumpAbilityAvailable();
    public abstract bool IsDoubleJumpAbilityAvailable();
    /// <summary>
    /// Multiplies only the curve-based speed from GetCurrentMoveXSpeed. The constant jumpXForce
    /// branch ignores it.
    /// </summary>
    public float AllJumpRatio { get; set; } = 1f;

    /// <summary>
    /// PerformJump sets this and JumpMaxDuration to the same minimum duration, so their ratio in
    /// GetCurrentMoveXSpeed is 1 unless a caller changes one of them.
    /// </summary>
    public float JumpExpectedDuration { get; set; }
    public float JumpMaxDuration { get; set; }

    #endregion

    public bool Gliding { get; private set; }


    /// <summary>
    /// The modifier added by SetGliding, kept apart from lastGravModifier so that gliding and jump
    /// gravity can be removed independently.
    /// </summary>
    private GenericGravityHandler.GravityModifier lastGlideGravModifier;

    public float RunSpeedModifiedByJumpRatio { get; protected set; } = 1f;
    /// <summary>
    /// Set by PerformJump. FixedUpdateCurrentJumpAndBehaviors clears it only after the character
    /// has been airborne and then grounded again.
    /// </summary>
    public bool HadJumped { get; set; }

    /// <summary>
    /// Two-stage latch: it is armed on the first airborne fixed step after a jump, and only once
    /// armed can a grounded step clear HadJumped.
    /// </summary>
    private bool canSwitchHadJumped;

    /// <summary>
    /// One-shot flag. HandleShouldJumpOrWallJump then reads JumpHoldInputID instead of JumpInputID
    /// for one call and clears the flag.
    /// </summary>
    public bool ForceInputHoldThisFrame { get; set; }

    public float JumpWallDirection { get; set; } = 1f;

    /// <summary>
    /// Invoked just before PerformJump in both the wall and regular branches of
    /// HandleShouldJumpOrWallJump, but not by HandleShouldSimpleJump.
    /// </summary>
    public Action ToDoJustBeforeJump { get; set; }
    #endregion

    #region Public Properties

    /// <summary>
    /// Evaluated from the current data against controller on every read, so a data swap changes it
    /// immediately.
    /// </summary>
    public override int MaxPossibleJumps => allData.CurrentData.maxPossibleJumps.GetValue(controller);

    public override bool IsJumping
    {
        get { return isJumping; }
        set
        {
            // Gravity is touched only on a real change, so setting true twice does not stack a
            // second modifier.
            if (value != isJumping)
            {
                if (value)
                {
                    if (CurrentJump.disableGravityDuringJump)
                    {
                        // Drops a leftover zero-ratio modifier before adding a new one, so at most
                        // one stays registered through the stored reference.
                        if (lastGravModifier != null && lastGravModifier.ratio == 0)
                            gravH.RemoveGravityModifier(lastGravModifier);
                        lastGravModifier = gravH.AddGravityModifier(0);
                    }
                }
                else
                {
                    // Ending the jump calls the handler with 0 rather than with the stored
                    // reference, then forgets that reference.
                    gravH.RemoveGravityModifier(0);
                    lastGravModifier = null;
                }
            }

            isJumping = value;
        }
    }

    private GenericGravityHandler.GravityModifier lastGravModifier;

    public override int AvailableJumps
    {
        get
        {
            
            // With CanJump false every "AvailableJumps > 0" gate fails, yet the stored count comes
            // back once CanJump is true.
            if(!CanJump)
                return 0;
            return availableJumps;
        }
        set => availableJumps = value;
    }

    #endregion

    #region Monobehaviours methods

    /// <summary>
    /// Fills each unassigned component by searching under transform.root, so references set in the
    /// inspector take precedence.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (inputHandler == null)
            inputHandler = transform.root.GetComponentInChildren<GenericInputHandler>();
        if (movement == null) movement = transform.root.GetComponentInChildren<ControllerMovement>();
        if (anim == null) anim = transform.root.GetComponentInChildren<ControllerAnimation>();
        if (gravH == null) gravH = transform.root.GetComponentInChildren<GenericGravityHandler>();
        if (groundCheck == null) groundCheck = transform.root.GetComponentInChildren<GroundCheck>();
        if (patternDetector == null) patternDetector = transform.root.GetComponentInChildren<PatternDetector>();
        if (shootTarget == null) shootTarget = transform.root.GetComponentInChildren<ShootTargetManager>();
        if (ikBones == null) ikBones = transform.root.GetComponentInChildren<IkBonesController>();
        if (stickOnWallHandler == null)
            stickOnWallHandler = transform.root.GetComponentInChildren<StickOnWallHandler>();
        if (inputBuffer == null) inputBuffer = transform.root.GetComponentInChildren<InputBuffer>();

        if (allData.CurrentData)
        {
            for (int i = 0; i < allData.CurrentData.allJumps.Length; i++)
            {
                // Clamp makes the force curve return its first or last key value outside its key
                // range instead of repeating.
                allData.CurrentData.allJumps[i].jumpForceDuringTime.preWrapMode = WrapMode.Clamp;
                allData.CurrentData.allJumps[i].jumpForceDuringTime.postWrapMode = WrapMode.Clamp;
            }
        }
    }

    /// <summary>
    /// Gravity changes only when gravH exists and the state flips. For example, SetGliding(true,
    /// 0.3f) adds a 0.3 modifier, but a second call with true and 0.5 changes nothing because
    /// Gliding is already true.
    /// </summary>
    public void SetGliding(bool newGlide, float ratio)
    {
        if (gravH && Gliding != newGlide)
        {
            if (newGlide)
            {
                // Removes any stale glide modifier before adding the new ratio.
                gravH.RemoveGravityModifier(lastGlideGravModifier);

                lastGlideGravModifier = gravH.AddGravityModifier(ratio);
            }
            else
            {
                gravH.RemoveGravityModifier(lastGlideGravModifier);
                lastGlideGravModifier = null;
            }
        }

        Gliding = newGlide;
    }

    /// <summary>
    /// The index must lie inside allJumps; there is no bounds check here.
    /// </summary>
    public SimpleJump GetJump(int index)
    {
        return allData.CurrentData.allJumps[index];
    }

    /// <summary>
    /// Sizes the timer to the first jump's minimum duration and subscribes to jump-count changes.
    /// OnDisableBehavior undoes the subscription.
    /// </summary>
    public void OnEnableBehavior()
    {
        if (allData.CurrentData.allJumps.Length > 0)
            jumpDurationTimer = MagicTimer.Init(this,
                allData.CurrentData.allJumps[0].jumpMinimumDuration, false, jumpDurationTimer,
                true);
        allData.CurrentData.maxPossibleJumps.OnValueChanged += OnChangedMaxPossibleJump;
    }

    public void OnDisableBehavior()
    {
        allData.CurrentData.maxPossibleJumps.OnValueChanged -= OnChangedMaxPossibleJump;
        // A re-enabled handler starts with jumping allowed again.
        CanJump = true;
    }

    public override void FixedUpdateCurrentJumpAndBehaviors()
    {
        // Creates the timer lazily if enabling did not, using 0.5 seconds when no jumps are
        // configured.
        if (jumpDurationTimer == null)
        {
            if (allData.CurrentData.allJumps.Length > 0)
                jumpDurationTimer = MagicTimer.Init(this,
                    allData.CurrentData.allJumps[0].jumpMinimumDuration, false, jumpDurationTimer,
                    true);
            else
                jumpDurationTimer = MagicTimer.Init(this,
                    0.5f, false, jumpDurationTimer,
                    true);
        }

        if (CurrentJump)
        {
            if (IsJumping)
            {
                CurrentJump.FixedUpdateJump(this);
                // FixedUpdateJump may end the jump, so IsJumping is read again here. If the total
                // modifier ratio has climbed above zero during a gravity-free jump, a fresh zero
                // modifier replaces the stored one.
                if (IsJumping && CurrentJump.disableGravityDuringJump && gravH.GetTotalModifierRatio() > 0)
                {
                    if (lastGravModifier != null && lastGravModifier.ratio == 0)
                        gravH.RemoveGravityModifier(lastGravModifier);
                    lastGravModifier = gravH.AddGravityModifier(0);
                }
            }
            else
            {
                // Called on every fixed step in which a jump asset is set but not active.
                CurrentJump.OnNotIsJumping(this);
            }
        }

        #region HasJumped

        if (HadJumped)
        {
            // The ceiling corner check runs on every fixed step from the jump until the landing
            // clears HadJumped.
            CheckHitCeilling();
            // Clearing is tested before arming, so a grounded step on the jump's own first frame
            // cannot clear HadJumped.
            if (canSwitchHadJumped && movement.GetIsGrounded())
            {
                HadJumped = false;
                canSwitchHadJumped = false;
            }

            if (!movement.GetIsGrounded() && !canSwitchHadJumped)
            {
                canSwitchHadJumped = true;
            }
        }

        #endregion
    }

    #endregion

    #region Jumps methods

    /// <summary>
    /// Tags a buffered jump as Down when vertical input falls below downDirectionY, which lets a
    /// down-jump during coyote time be refused.
    /// </summary>
    InputBuffer.InputData.Direction GetDirection()
    {
        if (inputHandler.GenericData.Vertical < allData.CurrentData.downDirectionY)
            return InputBuffer.InputData.Direction.Down;

        return InputBuffer.InputData.Direction.None;
    }
    public void RegisterJumpToInputBuffer(int inputType)
    {
        inputBuffer.PressInput(inputType, GetDirection());
    }

    /// <summary>
    /// True while WillRemoveAvaialbleJump is waiting out the coyote delay.
    /// </summary>
    private bool isOnCoyoteTime;
    /// <summary>
    /// Returns true only when a jump was actually started. Input is buffered first and then
    /// consumed by the gate below.
    /// </summary>
    public override bool HandleShouldJumpOrWallJump(WallCheckController wallCheckController, UturnHandler uturn
        , StateMachine stateM)
    {
        // A negative CanPerformNormalMovement blocks jumping, and the input is not even buffered.
        if (movement.CanPerformNormalMovement < 0)
            return false;
        var inputValue = JumpInputID;
        if (ForceInputHoldThisFrame)
        {
            ForceInputHoldThisFrame = false;
            inputValue = JumpHoldInputID;
        }
        if (inputHandler.GetInputValue(inputValue))
        {
            // Buffers only into an empty buffer, so repeated input values do not stack entries.
            if (inputBuffer.InputCount == 0)
                RegisterJumpToInputBuffer(inputValue);
        }
        if (inputHandler)
        {
            bool hasToExecuteWhenInWalKJumpState = (stateM.IsStateActive("StickOnWall") &&
                                             (wallCheckController.HasWallFront ||
                                              wallCheckController.HasWallBack));
            // Requires a buffered input plus one of three things: ground under the character,
            // jumps left, or sticking to a wall. The input is consumed before the refusal checks,
            // so a refused jump discards it.
            if (((movement.GetIsGrounded()
                  || AvailableJumps > 0)
                 || hasToExecuteWhenInWalKJumpState)
                && inputBuffer.InputCount > 0)
            {
                var lastInput = inputBuffer.ConsumeInput();
                if (allData.CurrentData.deniedJumpWhenInputDownAndCoyoteTime && !hasToExecuteWhenInWalKJumpState
                                                           && lastInput.direction == InputBuffer.InputData.Direction.Down
                                                           && isOnCoyoteTime)
                {
                    return false;
                }

                GroundControllerMovement  groundControllerMovement = movement as GroundControllerMovement;
                if (groundControllerMovement.IsUnderBumperInfluence && groundControllerMovement.IsBumperIsCancelingJump)
                {
                    return false;
                }

                // A wall jump is refused until the stick-on-wall state has lasted longer than
                // timeSinceInClimbStateMinToAllowJump.
                if (hasToExecuteWhenInWalKJumpState && stickOnWallHandler.timeSinceInState <= allData.CurrentData.timeSinceInClimbStateMinToAllowJump)
                {
                    return false;
                }
                // Walls are refreshed so the choice below uses this frame's contacts.
                wallCheckController.RefreshWalls();
                if (wallCheckController.HasWallFront || wallCheckController.HasWallBack)
                {
                    // The wall branch runs only when NoCanFlipTime is at most 0.05.
                    if (uturn.NoCanFlipTime <= 0.05f)
                    {
                        // With jumps left and not stuck to the wall, a nearby wall still falls
                        // through to a regular jump.
                        if (AvailableJumps <= 0 || (stateM && stateM.IsStateActive("StickOnWall")))
                        {
                            //directions
                            if (wallCheckController.HasWallBack)
                                JumpWallDirection = uturn.GetSpriteDirection();
                            else
                            {
                                // With the wall in front, the jump goes opposite the facing and
                                // the character is flipped to face away from the wall.
                                JumpWallDirection = -uturn.GetSpriteDirection();
                                uturn.FlipCharacter();
                            }

                            // A WallJump entry past index 0 sets NoUturnTime to its minimum
                            // duration plus 0.18, so 0.4 gives 0.58. Otherwise the Double entry is
                            // used.
                            var indx = GetJumpIndex(JumpControllerData.JumpType.WallJump);
                            if (indx > 0)
                                uturn.NoUturnTime = allData.CurrentData.allJumps[indx].jumpMinimumDuration + 0.18f;
                            else
                                indx = GetJumpIndex(JumpControllerData.JumpType.Double);

                            if (shootTarget)
                            {
                                // Aims shooting along the sprite direction after the possible
                                // flip.
                                shootTarget.LastDir = Vector2.right * uturn.GetSpriteDirection();
                            }

                            if (ikBones)
                            {
                                ikBones.ForceUpdateShootDirection(Vector2.right * uturn.GetSpriteDirection());
                            }

                            ToDoJustBeforeJump?.Invoke();
                            // Uses animation index 2. PerformJump never spends a jump for a
                            // WallJump entry, so dontConsume matters only when the Double entry is
                            // used as the fallback.
                            return PerformJump(indx, 2, dontConsume: !allData.CurrentData.WallJumpConsumeAJump);
                        }
                    }
                }

                if (AvailableJumps > 0)
                {
                    ToDoJustBeforeJump?.Invoke();
                    // The first jump is the one taken while the count is full. With max 2, a count
                    // of 2 picks Normal with animation 0 and a count of 1 picks Double with
                    // animation 1. After the coyote window has removed one jump, the first air
                    // jump is therefore a Double.
                    var isNotFirstJump = !(AvailableJumps == MaxPossibleJumps);
                    return PerformJump(
                        isNotFirstJump
                            ? GetJumpIndex(JumpControllerData.JumpType.Double)
                            : GetJumpIndex(JumpControllerData.JumpType.Normal), isNotFirstJump ? 1 : 0);
                }
            }
            
        }

        return false;
    }

    /// <summary>
    /// Bypasses the input buffer and treats a missing inputHandler as pressed. It returns true
    /// whenever the gate passes, whatever PerformJump returns.
    /// </summary>
    public override bool HandleShouldSimpleJump(bool forceAvailableJump = false,
        bool resetAvailableJumpsOnInput = false)
    {
        if (!inputHandler || inputHandler.GetInputValue(JumpInputID))
        {
            if (((movement.GetIsGrounded()
                  || AvailableJumps > 0)
                 || forceAvailableJump))
            {
                // Refilling first makes the count equal the max, so the Normal entry is picked.
                if (resetAvailableJumpsOnInput)
                    ResetAvailableJumps();
                var isNotFirstJump = !(AvailableJumps == MaxPossibleJumps);
                PerformJump(
                    isNotFirstJump
                        ? GetJumpIndex(JumpControllerData.JumpType.Double)
                        : GetJumpIndex(JumpControllerData.JumpType.Normal), isNotFirstJump ? 1 : 0);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first entry of that type, or -1, which PerformJump rejects.
    /// </summary>
    public override int GetJumpIndex(JumpControllerData.JumpType type)
    {
        for (int i = 0; i < allData.CurrentData.allJumps.Length; i++)
        {
            if (allData.CurrentData.allJumps[i].type == type)
                return i;
        }

        return -1;
    }


    /// <summary>
    /// True when horizontal input of at least 0.3 points away from the touching wall. For example,
    /// facing right (1) with a front wall and axis -0.5, the sign -1 differs from 1, so the result
    /// is true. Walking on the roof reverses both comparisons.
    /// </summary>
    bool DirOtherSideOfWall(ControllerMovement move, WallCheckController wallCheckController,
        GenericInputHandler inputHandler, UturnHandler uturn)
    {
        float axisValue = inputHandler == null ? 0 : inputHandler.GetAxisInputValue(HorizontalInputId);

        if (Mathf.Abs(axisValue) < 0.3f)
            return false;

        if (move.WalkOnRoof())
            return (wallCheckController.HasWallFront &&
                    Mathf.Sign(axisValue) == uturn.GetSpriteDirection())
                   || (wallCheckController.HasWallBack &&
                       Mathf.Sign(axisValue) != uturn.GetSpriteDirection());

        return (wallCheckController.HasWallFront &&
                Mathf.Sign(axisValue) != uturn.GetSpriteDirection())
               || (wallCheckController.HasWallBack &&
                   Mathf.Sign(axisValue) == uturn.GetSpriteDirection());
    }

    /// <summary>
    /// Editor context-menu action that creates a new data asset.
    /// </summary>
    [ContextMenu("Create New Data")]
    void CreateNewData()
    {
        ScriptableCreator.CreateScriptable<ClassicJumpControllerData>();
    }

    public override bool PerformJump(int jumpIndex = 0, int animIndex = 0, bool force = false, bool dontConsume = false)
    {
        // Rejects the -1 from GetJumpIndex and an empty jump list.
        if (jumpIndex < 0 || allData.CurrentData.allJumps.Length == 0)
            return false;
        // force skips the ability check.
        if (!IsJumpAbilityAvailable() && !force)
            return false;
        // Only the upper bound can still fail here; an index past the end falls back to entry 0.
        if (jumpIndex >= allData.CurrentData.allJumps.Length || jumpIndex < 0)
            jumpIndex = 0;


        anim.SetFloat(AnimToHashCode.jumpIndex, animIndex);
        anim.SetBool(AnimToHashCode.isJumping, true);
        anim.ResetTrigger(AnimToHashCode.uturn);
        anim.ResetTrigger(AnimToHashCode.landing);
        // Forcing a jump while already jumping leaves the jump trigger alone. Otherwise the
        // trigger fires and resets after two frame deltas.
        if (!(IsJumping && force))
            anim.SetTriggerAndReset(AnimToHashCode.performJump, Time.deltaTime * 2);

        jumpDurationTimer.ResetTimer(allData.CurrentData.allJumps[jumpIndex].jumpMinimumDuration);
        jumpDurationTimer.ResetElapsedTime();
        JumpExpectedDuration = allData.CurrentData.allJumps[jumpIndex].jumpMinimumDuration;
        JumpMaxDuration = allData.CurrentData.allJumps[jumpIndex].jumpMinimumDuration;
        // Entry 0 clears every no-gravity effect on the handler.
        if (jumpIndex == 0)
            gravH.RemoveAllNoGrav();
        // Chaining entry 1 while entry 2 is current keeps IsJumping true, so the setter's gravity
        // code would not run. The zero modifier is therefore added here instead.
        if (jumpIndex == 1 && CurrentJumpIndex == 2 &&
            allData.CurrentData.allJumps[jumpIndex].disableGravityDuringJump)
        {
            if (lastGravModifier != null && lastGravModifier.ratio == 0)
                gravH.RemoveGravityModifier(lastGravModifier);
            lastGravModifier = gravH.AddGravityModifier(0);
        }

        // WallJump entries never spend a jump, and dontConsume spares the other entries.
        if (allData.CurrentData.allJumps[jumpIndex].type != JumpControllerData.JumpType.WallJump
            && !dontConsume)
            AvailableJumps--;
        // After a wall jump this option sets the count to exactly 1, whatever it was before.
        if (allData.CurrentData.allJumps[jumpIndex].type == JumpControllerData.JumpType.WallJump &&
            allData.CurrentData.canAlwaysDoubleJumpAfterAWalljump)
            AvailableJumps = 1;
        // CurrentJump is assigned before IsJumping becomes true because the setter reads
        // CurrentJump.disableGravityDuringJump.
        CurrentJumpIndex = jumpIndex;
        CurrentJump = allData.CurrentData.allJumps[jumpIndex];
        gravH.ResetGravityinertia();
        IsJumping = true;
        HadJumped = true;

        if (CurrentJump)
            CurrentJump.OnBeginJump(this);

        return true;
    }

    void RefreshAnimator()
    {
        anim.ForceRefreshAnimatorCurrentAnim(0);
    }

    public override void ResetAvailableJumps()
    {
        AvailableJumps = MaxPossibleJumps;
    }

    /// <summary>
    /// Landing always refills jumps. It ends the jump only off one-way ground and past half the
    /// timer, so 0.1 of 0.4 seconds (0.25) keeps the jump going.
    /// </summary>
    public void ReactToGrounded()
    {
        ResetAvailableJumps();
        if (!groundCheck.IsOnOneWay && IsJumping && jumpDurationTimer.GetElapsedTime() / jumpDurationTimer.GetTotaltime() > 0.5f)
            IsJumping = false;
    }

    public void OnAwake()
    {
        if (groundCheck)
        {
            groundCheck.OnTouchGround += ReactToGrounded;
        }

        // Built once from the data current at Awake, so a later data swap keeps the old coyote
        // length.
        wait = new WaitForSeconds(allData.CurrentData.canJumpAfterNotGrounded);
    }

    private void OnChangedMaxPossibleJump(int newNbJump)
    {
        // Refills only when the reported value differs from the max read from the current data.
        if (newNbJump != MaxPossibleJumps)
        {
            ResetAvailableJumps();
        }
    }
    
    /// <summary>
    /// Returns the constant jumpXForce when the curve is off, and -1 when no jump is active.
    /// </summary>
    public override float GetCurrentMoveXSpeed()
    {
        if (IsJumping)
        {
            if (!CurrentJump.useCurveForX)
                return CurrentJump.jumpXForce;

            // Speed comes from the curve's change over the last fixed step. For example, a force
            // of 10, a curve moving from 0.20 to 0.25 and a step of 0.02 give 10×0.05×50 = 25.
            float currentRatioTime = jumpDurationTimer.GetElapsedTime() / JumpExpectedDuration;
            // Equal expected and max durations make this exactly one fixed step.
            float timeFixedDelta = Time.fixedDeltaTime * (JumpExpectedDuration / JumpMaxDuration);
            float lastRatioTime =
                (jumpDurationTimer.GetElapsedTime() - timeFixedDelta) / JumpExpectedDuration;
            float valueToApply =
                CurrentJump.jumpXForceDuringTime.Evaluate(currentRatioTime) -
                CurrentJump.jumpXForceDuringTime.Evaluate(lastRatioTime);
            float resultValue = CurrentJump.jumpXForce * valueToApply * (1 / Time.fixedDeltaTime);
            // Reverses the sign for controllers listed under an active reverse-gravity rule.
            resultValue = (ReverseGravitySpecialRule.reversedControllers.Contains(controller) &&
                           SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType
                               .ReverseGravitySpecialRule)
                ? -1
                : 1) * resultValue;
            resultValue *= AllJumpRatio;
            Debug.Log(resultValue);
            return resultValue;
        }
        return -1;
    }

    #endregion

    #region Coroutines


    public override void OnNotGroundedAnymore()
    {
        // Runs on the shared CoroutineHandler, so the coroutine lives with that object rather than
        // this component.
        SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(WillRemoveAvaialbleJump());
    }

    private WaitForSeconds wait;

    IEnumerator WillRemoveAvaialbleJump()
    {
        isOnCoyoteTime = true;
        yield return wait;
        isOnCoyoteTime = false;
        // After the delay, one jump is removed only if the count is still full, no jump has
        // started and the character is still airborne. With max 2, walking off a ledge leaves 1.
        if (AvailableJumps >= MaxPossibleJumps && !IsJumping &&
            !movement.GetIsGrounded())
            AvailableJumps -= 1;
    }

    #endregion

    #region Flags

    public void SetThisFlags(List<Flag> flags)
    {
        // Refills jumps only when the flags actually switched the data asset.
        if(allData.RefreshCurrentDataFromFlags(flags))
            ResetAvailableJumps();
    }

    #endregion

    /// <summary>
    /// Probes three points above the head: the center, plus both corners pushed outward by
    /// sideTolerance. When all three agree nothing happens. Otherwise a corner whose result differs
    /// pushes the character by translateByFrame toward that side, right first, unless horizontal
    /// input beyond 0.7 points the other way.
    /// </summary>
    protected virtual void CheckHitCeilling()
    {
        var controllerTopPosition = (Vector2) movement.GetControllerTop(false) + Vector2.up *
            allData.CurrentData.upDelta;
        var controllerTopRightPosition = (Vector2) movement.GetControllerRightTop(false) + Vector2.up *
            allData.CurrentData.upDelta + Vector2.right * allData.CurrentData.sideTolerance;
        var controllerTopLeftPosition = (Vector2) movement.GetControllerLeftTop(false) + Vector2.up *
            allData.CurrentData.upDelta + Vector2.left * allData.CurrentData.sideTolerance;

        bool hitCenter = patternDetector.IsBlocNoneOrOneWay(controllerTopPosition);
        bool hitSideRight = patternDetector.IsBlocNoneOrOneWay(controllerTopRightPosition);
        bool hitSideLeft = patternDetector.IsBlocNoneOrOneWay(controllerTopLeftPosition);
        // Draws the corner probe marks as red lines in the Scene view.
        Debug.DrawLine(controllerTopRightPosition + Vector2.left * 0.1f,
            controllerTopRightPosition + Vector2.right * 0.1f,
            Color.red);
        Debug.DrawLine(controllerTopLeftPosition + Vector2.left * 0.1f,
            controllerTopLeftPosition + Vector2.right * 0.1f,
            Color.red);
        if (hitCenter && hitSideRight && hitSideLeft
            || (!hitCenter && !hitSideRight && !hitSideLeft))
        {
            return;
        }

        Vector2 dir = Vector2.zero;
        if (hitSideRight && !(inputHandler.GenericData.Horizontal < -0.7f))
        {
            dir = Vector2.right;
        }
        else if (hitSideLeft && !(inputHandler.GenericData.Horizontal > 0.7f))
        {
            dir = Vector2.left;
        }
        if(dir != Vector2.zero)
            movement.Translate(dir * allData.CurrentData.translateByFrame);
    }
}
