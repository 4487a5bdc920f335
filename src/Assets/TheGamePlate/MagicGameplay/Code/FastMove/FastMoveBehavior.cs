/*
 * Drives an airborne dash: OnUpdate starts it when the player is airborne, in NormalMovement,
 * pressing the dash input and under the per-flag limit, then times it; OnFixedUpdate pushes the
 * controller each physics step until durationTime passes. Settings come from allData, which
 * SetThisFlags refreshes from the controller's flags. Touching ground resets the dash count and
 * ends a running dash, which may trigger DoCrush. Subclasses supply the input IDs and can override
 * DoCrush.
 */
using Magic.RoomEditor;
using Magic.StateMachine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;
using static PushableDetector;

/// <summary>
/// A behavior that make a player make a leap in a certain direction
/// </summary>
public abstract class FastMoveBehavior : MagicBehavior, IOnUpdate,IOnFixedUpdate, IFlagable
{
    #region Public Variables
    public GroundControllerMovement movement;
    public ClassicJumpHandler jumpHandler;
    public GroundCheck groundCheck;
    public GenericInputHandler inputHandler;
    public GenericGravityHandler gravityHandler;
    public StateMachine stateMachine;
    public CustomAnimatorClassic animator;
    public CollidingEnumerator meleeDetector;
    public Animator colliderAnimator;
    [HideInInspector]
    public bool isOnFastMove = false;

    #endregion Public Variables

    #region Private Variables

    /// <summary>
    /// Normalized input direction for the running dash, reset to zero on stop.
    /// </summary>
    private Vector2 currentDir = Vector2.zero;
    private Vector2 target = Vector2.zero;
    private Vector2 tmpTarget = Vector2.zero;
    private Vector2 startPosition = Vector2.zero;
    private bool jumpCondition = false;
    private float elapsedTime = 0.0f;
    private float strength = 0.0f;
    [ShowInInspector]
    private bool CanFastMove => currentCompteur < allData.CurrentData.maxFastMoveBeforeReset; //peut faire des appuis dashs
    private int currentCompteur = 0; //nombre d'appui dash effectué puisque dernier "reset"

    public FastMoveFlagToData allData = new FastMoveFlagToData();

    [System.Serializable]
    public class FastMoveCouple : FlagDataCouple<FastMoveData>
    {
        
    }
    [System.Serializable]
    public class FastMoveFlagToData : FlagToDataList<FastMoveData, FastMoveCouple>
    {
    
    }
    #endregion Private Variables

    #region Abstract Methods

    public abstract int FastMoveInputID { get; }

    public abstract int FastMoveHoldInputID { get; }
    #endregion Abstract Method
    #region Methods

    /// <summary>
    /// Ground contact is the only reset hook shown; groundCheck must already be linked here.
    /// </summary>
    public void OnEnable()
    {
        groundCheck.OnTouchGround += CanFastMoveReset;
    }
    /// <summary>
    /// Called on touching ground: a running dash stops with isStoped true so the crush check can
    /// run, then the counter clears.
    /// </summary>
    protected void CanFastMoveReset()
    {
        if (isOnFastMove)
        {
            StopFastMove(true);
        }

        currentCompteur = 0;
    }
    protected override void LinkAllDependencies()
    {
        if (movement == null)
        {
            movement = controller.GetComponentInChildren<GroundControllerMovement>();
        }

        if (jumpHandler == null)
        {
            jumpHandler = controller.GetComponentInChildren<ClassicJumpHandler>();
        }

        if (groundCheck == null)
        {
            groundCheck = controller.GetComponentInChildren<GroundCheck>();
        }

        if (inputHandler == null)
        {
            inputHandler = controller.GetComponentInChildren<GenericInputHandler>();
        }
        if (gravityHandler == null)
        {
            gravityHandler = controller.GetComponentInChildren<GenericGravityHandler>();
        }

        if (stateMachine == null)
        {
            stateMachine = controller.GetComponentInChildren<StateMachine>();
        }

        if (animator == null)
        {
            animator = controller.GetComponentInChildren<CustomAnimatorClassic>();
        }
    }

    public void OnUpdate()
    {
        // True only for a two-jump setup while on the second jump, used when shouldBeInDoubleJump
        // is set.
        jumpCondition = jumpHandler.MaxPossibleJumps == 2 && jumpHandler.CurrentJumpIndex == 1;

        if (!isOnFastMove && CanFastMove && !groundCheck.IsGrounded)
        {
            if (!allData.CurrentData.shouldBeInDoubleJump || jumpCondition )
            {
                // No new dash starts while one runs, on the ground, outside NormalMovement, or
                // once the count is used up.
                if (stateMachine.IsStateActive("NormalMovement") && inputHandler.GetInputValue(FastMoveInputID, DisabledType.none))
                {
                    StartFastMove();
                }
            } 
        }

        if (isOnFastMove)
        {
            // Any object in the melee detector during a dash starts the melee animations, again on
            // each update while contact lasts.
            if (meleeDetector && meleeDetector.GetCollidingObjectCount() > 0)
            {
                StartMeleeAtk();
            }
            // Time advances per frame here but is read in OnFixedUpdate to end and shape the dash.
            elapsedTime += Time.deltaTime;
        }
    }
    public void OnFixedUpdate()
    {
        if (isOnFastMove)
        {
            if (elapsedTime > allData.CurrentData.durationTime)
            {
                StopFastMove();
                return;
            }
            switch (allData.CurrentData.moveType)
            {
                case FastMoveData.FastMoveType.Physiqued:
                    // Example: durationTime 0.5, elapsed 0.25: the curve at 0.5 times strength is
                    // added along currentDir this step.
                    strength = allData.CurrentData.forceCurve.Evaluate(elapsedTime / allData.CurrentData.durationTime) * allData.CurrentData.strength;
                    movement.AddMovement(currentDir * strength);
                    break;
                case FastMoveData.FastMoveType.LerpVector:
                    float strengthEval = allData.CurrentData.forceCurve.Evaluate(elapsedTime / allData.CurrentData.durationTime);
                    // Example: start (0,0), dir (1,0), length 3 gives target (3,0); a curve value
                    // of 0.5 puts tmpTarget at (1.5,0), and the move added is the offset from the
                    // controller center to that point.
                    tmpTarget = startPosition + (target - startPosition) * strengthEval;
                    movement.AddMovement(tmpTarget - (Vector2)movement.GetControllerCenter());
                    break;
                default:
                    break;
            }
        }
    }

    public void StartMeleeAtk()
    {
        if (colliderAnimator && !string.IsNullOrEmpty(allData.CurrentData.meleeAnimCollider))
        {
            colliderAnimator.Play(allData.CurrentData.meleeAnimCollider);
        }

        if (animator && !string.IsNullOrEmpty(allData.CurrentData.playerAnimInMelee))
        {
            animator.PlayAnimation(allData.CurrentData.playerAnimInMelee, false, 0);
        }
    }

    protected void StartFastMove()
    {
        // Dashes are off for the current flag set, even though the counter and input checks
        // passed.
        if (!allData.CurrentData.canFastMove) return;
        if (movement.IsUnderBumperInfluence)
        {
            // A bumper push in progress is cancelled so it does not fight the dash.
            movement.CurrentActiveBumper.RemoveUser(controller);
        }
        if (isOnFastMove)
        {
            StopFastMove();
        }
        isOnFastMove = true;
        // Counted here, so only the ground reset lets the next dash start once the limit is
        // reached.
        currentCompteur++;
        elapsedTime = 0.0f;
        currentDir.x = inputHandler.GenericData.Horizontal;
        currentDir.y = inputHandler.GenericData.Vertical;
        // No stick input dashes straight up.
        if (currentDir == Vector2.zero) currentDir = Vector2.up;
        currentDir.Normalize();

        foreach (GameAction action in allData.CurrentData.toDoOnStart)
        {
            action.Action(this);
        }

        if (!string.IsNullOrEmpty(allData.CurrentData.animToPlay))
        {
            animator.PlayAnimation(allData.CurrentData.animToPlay, false, 0);
        }
        switch (allData.CurrentData.moveType)
        {
            case FastMoveData.FastMoveType.Physiqued:
                // Physiqued dashes change gravity only when the stick is not held down past -0.1.
                if (inputHandler.GenericData.Vertical >-0.1f)
                {
                    gravityHandler.AddGravityModifier(allData.CurrentData.gravityMod);

                }
                break;
            case FastMoveData.FastMoveType.LerpVector:
                gravityHandler.AddGravityModifier(allData.CurrentData.gravityMod);
                startPosition = movement.GetControllerCenter();
                // The path is fixed at start, so later input does not steer a LerpVector dash.
                target = startPosition + (currentDir * allData.CurrentData.length);
                break;
            default:
                break;
        }
    }

    protected void StopFastMove(bool isStoped = false)
    {
        isOnFastMove = false;
        elapsedTime = 0.0f;
        currentDir.x = 0;
        currentDir.y = 0;
        switch (allData.CurrentData.moveType)
        {
            case FastMoveData.FastMoveType.Physiqued:
                // The modifier is removed for both move types, matching the one added at start.
                gravityHandler.RemoveGravityModifier(allData.CurrentData.gravityMod);
                strength = 0.0f;
                break;
            case FastMoveData.FastMoveType.LerpVector:
                gravityHandler.RemoveGravityModifier(allData.CurrentData.gravityMod);
                break;
            default:
                break;
        }
        // Crush only follows a dash ended by touching ground, on solid ground or on a one-way
        // platform while holding down past -0.2.
        if (isStoped && allData.CurrentData.fastMoveUserCrushAttack)
        {
            if ((groundCheck.IsGrounded && !groundCheck.IsOnOneWay) || (groundCheck.IsOnOneWay && inputHandler.GenericData.Vertical < -0.2f))
            {
                DoCrush();
            }
        }
    }
    /// <summary>
    /// Empty here; subclasses put the crush effect in an override.
    /// </summary>
    public virtual void DoCrush()
    {

    }

    /// <summary>
    /// Picks the FastMoveData matching the given flags into CurrentData.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
    #endregion Methods
}
