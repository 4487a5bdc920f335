/*
 * Looks each fixed step for corner and one-way platform situations and starts the matching corner
 * handling. OnFixedUpdate asks the pattern detector for a corner in front or behind, or only
 * behind while StickOnWall is active, and works out a target. It then reclassifies the corner type
 * in a fixed order: up-two-block, then falling, then grounded. If no corner start happens, it
 * tries passing through a one-way platform and can optionally lift a player whose feet are stuck
 * in one. CanStartPassOneWay adds movement, direction and zipline checks on top of the base rules.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class CornerTriggerPatternHandler : CornerTriggerHandler, IOnFixedUpdate
{
    //We update the trigger in fixed update since we need the player position to be updated
    public GroundCheck groundCheck;

    /// <summary>
    /// Lets each subclass decide when pattern-based triggering may begin; it is only consulted when
    /// a state machine exists.
    /// </summary>
    protected abstract bool CanStartPatterCornerTrigger();

    /// <summary>
    /// The target stays zero unless a branch below computes one, and a zero target never starts a
    /// corner trigger.
    /// </summary>
    public void OnFixedUpdate()
    {
        // Holds canClimbCornerWhenBack and is passed on to CanStartCornerTriggerHandling below.
        bool getOutIfHeadHitRoof = allData.CurrentData.canClimbCornerWhenBack;
        bool canClimbCornerWhenFalling = allData.CurrentData.canClimbCornerWhenFalling;
        bool foundSomething = false;
        bool fromPlayerBack = false;
        Vector2 target = Vector2.zero;
        bool canPerformPlayerInputCheck = true;
        // Stays -1 unless the StickOnWall branch replaces it with the climb-specific input
        // threshold.
        float minXDirectionValue = -1f;


        CornerTriggerType type = CornerTriggerType.Nothing;

        if (statemachine == null || CanStartPatterCornerTrigger()) //Player with no state machine can always trigger corner
        {
            Vector2Int nonOffsetTarget, backPos, nonOffsetTargetBack;

            // A front corner wins over a back one; the back result only fills in when the front
            // finds nothing.
            CornerTriggerType resultInFront = patternDetector.HasCornerTriggerInFront(out nonOffsetTarget);
            CornerTriggerType resultInBack = patternDetector.HasCornerTriggerInBack(out backPos, true);

            if (resultInFront != CornerTriggerType.Nothing || resultInBack != CornerTriggerType.Nothing)
            {
                if (resultInFront != CornerTriggerType.Nothing)
                {
                    type = resultInFront;
                    nonOffsetTargetBack = nonOffsetTarget;
                }
                else
                {
                    type = resultInBack;
                    fromPlayerBack = true;
                    nonOffsetTargetBack = backPos;
                }
                foundSomething = true;

                if (type == CornerTriggerType.NormalFromBelowCorner || type == CornerTriggerType.OneBlocCorner || type == CornerTriggerType.StairWayCorner)
                {
                    // FallingCorner and OneWayCorner found in this branch get no target.
                    // foundSomething is still set, but the start check at the end fails on the
                    // zero target.
                    target = patternDetector.CornerTriggerTarget(nonOffsetTargetBack, fromPlayerBack);
                }
                else if (type == CornerTriggerType.UpTwoBlock)
                {
                    // An up-two-block target is only taken when HasGroundUnderSimple(true) reports
                    // nothing; otherwise the target stays zero.
                    if (!patternDetector.HasGroundUnderSimple(true)) //Collision check
                    {
                        target = patternDetector.CornerTriggerUpTarget(fromPlayerBack);
                    }
                }
            }
        }
        else if (statemachine.IsStateActive("StickOnWall"))
        {
            Vector2Int backPos;
            // While stuck on a wall, only the back is searched, with false instead of true as the
            // detector's second argument. One-way corners also get a target here.
            type = patternDetector.HasCornerTriggerInBack(out backPos, false);
            if (type != CornerTriggerType.Nothing)
            {

                fromPlayerBack = true;
                foundSomething = true;

                // Climbing uses its own input threshold and its own input-check flag.
                minXDirectionValue = allData.CurrentData.minXInputToCliffTrigger_FromClimb;
                canPerformPlayerInputCheck = allData.CurrentData.checkInputInClimb;

                if (type == CornerTriggerType.NormalFromBelowCorner || type == CornerTriggerType.OneBlocCorner || type == CornerTriggerType.StairWayCorner)
                {
                    target = patternDetector.CornerTriggerTarget(backPos, fromPlayerBack);
                }
                else if (type == CornerTriggerType.UpTwoBlock)
                {
                    if (!patternDetector.HasGroundUnderSimple(true)) //Collision check
                    {
                        target = patternDetector.CornerTriggerUpTarget(fromPlayerBack);
                    }
                }
                else if (type == CornerTriggerType.OneWayCorner)
                {
                    target = patternDetector.CornerTriggerTargetOneWay(backPos);
                }
            }
        }

        // When onlyAllowFallingCornerForOneBlock is false, up-two-block becomes normal here,
        // before the falling test, so it can turn into a falling corner. Otherwise it is only
        // converted at the later step and never becomes falling.
        if (!allData.CurrentData.onlyAllowFallingCornerForOneBlock && type == CornerTriggerType.UpTwoBlock)
        {
            type = CornerTriggerType.NormalFromBelowCorner;
        }

        //Here we check if we should trigger falling corner instead of normal
        if ((type == CornerTriggerType.NormalFromBelowCorner && !groundCheck.IsGrounded) && canClimbCornerWhenFalling)
        {
            // Falling needs the target at most maxYDistanceToBeFalling above the player and within
            // maxDistanceToBeFalling overall. Example: target (10,5) and player (9.5,4.9) give
            // offset (0.5,0.1); y 0.1 ≤ 0.3 and squared length 0.26 ≤ 2.25, so the corner becomes
            // falling.
            Vector2 distance = target - (Vector2)mov.GetPosition();
            if (distance.y <= allData.CurrentData.maxYDistanceToBeFalling && distance.sqrMagnitude <= allData.CurrentData.maxDistanceToBeFalling * allData.CurrentData.maxDistanceToBeFalling)
            {
                type = CornerTriggerType.FallingCorner;
            }
        }

        //Check if we should convert up two block corner trigger to normal
        if (type == CornerTriggerType.UpTwoBlock)
        {
            type = CornerTriggerType.NormalFromBelowCorner;
        }

        //Check if we should convert normal to ground one
        if (type == CornerTriggerType.NormalFromBelowCorner && groundCheck.IsGrounded)
        {
            // This step follows the falling test, which requires not being grounded, so a grounded
            // normal corner always ends as OneBlocCorner.
            type = CornerTriggerType.OneBlocCorner;
        }

        //Check if a corner has been found and if we can start the cornerTrigger
        bool hasStarted = false;
        if (foundSomething)
        {
            // CanStartCornerTriggerHandling is evaluated whenever something was found, even with a
            // zero target. StartCornerTriggerHandling runs only after every other condition
            // passes, through short-circuit evaluation.
            bool canPerformCornerTrigger = CanStartCornerTriggerHandling(target, uturnHandler.GetSpriteDirection(), canPerformPlayerInputCheck, getOutIfHeadHitRoof, canClimbCornerWhenFalling, minXDirectionValue);
            if (target != Vector2.zero && canPerformCornerTrigger && type != CornerTriggerType.Nothing && StartCornerTriggerHandling(target, allData.CurrentData.normalCornerBehavior, type))
            {
                hasStarted = true;
            }
        }

        //Check if on OneWay Pass
        if (!hasStarted)
        {
            // The upward-velocity requirement applies only when needVelYUpToTakeOneWay is set;
            // otherwise the pass is considered at any vertical speed.
            if (allData.CurrentData.needVelYUpToTakeOneWay && mov.Velocity.y >= 0 || !allData.CurrentData.needVelYUpToTakeOneWay)
            {
                //We should trigger a passingPlatformCornerTriggerHandler
                if ((allData.CurrentData.beingInsideOneWayIsEnoughToTrigger && (patternDetector.IsHeadHittingOneWay(0.05f) || patternDetector.IsInsideOneWay() || type == CornerTriggerType.OneWayCorner)) ||
                   (!allData.CurrentData.beingInsideOneWayIsEnoughToTrigger && (patternDetector.IsHeadHittingOneWay(0.05f) || patternDetector.IsInsideOneWay()) && type == CornerTriggerType.OneWayCorner)) //Out Of Platform & hit head on platform
                {
                    // Reached in two cases. With beingInsideOneWayIsEnoughToTrigger, a head hit,
                    // being inside a one-way or a OneWayCorner type is enough. Without it, a head
                    // hit or being inside must coincide with a OneWayCorner type. The corner type
                    // found above is passed on unchanged.
                    target = patternDetector.PassOneWayTarget(allData.CurrentData.passOneWayTargetOffset);
                    if (target != Vector2.zero && CanStartPassOneWay(target))
                    {
                        StartCornerTriggerHandling(target, allData.CurrentData.behaviorTypeOneWay, type);
                    }
                }
            }

        }

        // This lift needs a vertical velocity of exactly zero and either no state machine or
        // NormalMovement active. hasStarted only records the corner start above, so this can also
        // run after a one-way start in the same step.
        if (allData.CurrentData.smallCornerTriggerToAvoidPlayerGettingStuckInsideOneWay && !hasStarted && mov.Velocity.y == 0 && patternDetector.IsPlayerFootStuckInOneWay(allData.CurrentData.cornerOneWayOffetY) && (statemachine == null || statemachine.IsStateActive("NormalMovement")))
        {
            target = patternDetector.GetUpCellPos();
            // Passing false skips the player-direction test in CanStartPassOneWay.
            if (target != Vector2.zero && CanStartPassOneWay(target, false))
            {
                StartCornerTriggerHandling(target, allData.CurrentData.normalCornerBehavior, type);
            }
        }
    }

    /// <summary>
    /// Adds denials on top of the base check, which is always called with playerDir true. The
    /// player-direction test below is the only part that playerDir controls.
    /// </summary>
    public override bool CanStartPassOneWay(Vector2 targetPosition, bool playerDir = true)
    {
        if (!base.CanStartPassOneWay(targetPosition, true)) return false;

        //If bumpup
        if (fastMoveBehavior && fastMoveBehavior.isOnFastMove)
        {
            return false;
        }
        if (mov && mov.IsUnderBumperInfluence)
        {
            return false;
        }

        if (playerDir && allData.CurrentData.passOneWayBasedOnPlayerDirection)
        {
            float directionToCheck = inputHandler.GenericData.Horizontal;
            Vector3 playerTop = mov.GetControllerTop(true);
            playerTop.y += 1;
            Vector2 lastMove = mov.GetAvrLastMove();
            // A zero average last move falls back to the sprite direction so Mathf.Sign gets a
            // real facing, since Mathf.Sign returns 1 for zero.
            if (lastMove.x == 0)
            {
                lastMove.x = uturnHandler.GetSpriteDirection();
            }
            // This is the cell one step ahead in the facing direction and one row below the
            // target. When checkNextBlockOneWay is set, the direction test can only deny the pass
            // if that cell is empty.
            Vector2 nextTileInput = targetPosition + new Vector2(Mathf.Sign(lastMove.x), -1);
            if (patternDetector.IsBlocNextToOneWayEmpty(nextTileInput) || !allData.CurrentData.checkNextBlockOneWay)
            {
                // Compares the target with a point one unit above the controller top, shifted by
                // horizontal input. Example: target (5,10), top (6,9) and input 0 give point
                // (6,10) and offset (-1,0). Facing right gives sign 1 against -1, and squared
                // length 1 exceeds 0.1², so the pass is denied.
                Vector2 distance = (targetPosition - new Vector2(playerTop.x + directionToCheck, playerTop.y));
                if (Mathf.Sign(lastMove.x) != Mathf.Sign(distance.x) && distance.sqrMagnitude > allData.CurrentData.tolerancePlayerDirection * allData.CurrentData.tolerancePlayerDirection)
                {
                    return false;
                }
            }
        }

        // A one-way directly above the target also denies the pass.
        if (patternDetector.IsBlocOneUpOneway(targetPosition))
        {
            return false;
        }

        if (statemachine && statemachine.IsStateActive("Zipline"))
        {
            return false;
        }

        return true;
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // An unassigned detector or ground check is searched for among all children of the
        // controller's root object.
        if (patternDetector == null)
        {
            patternDetector = controller.transform.root.GetComponentInChildren<PatternDetector>();
        }

        if (groundCheck == null)
        {
            groundCheck = controller.transform.root.GetComponentInChildren<GroundCheck>();
        }
    }
}

/// <summary>
/// Tuning values for corner and one-way triggering.
/// </summary>
public class CornerTrigger_Data : GameData
{
    public bool getOutIfHeadHitRoof;

    public bool stayInCornerStateIfInsideOneWay;

    /// <summary>
    /// When true, a head hit or being inside a one-way is enough for a pass; when false, the
    /// detected corner must also be OneWayCorner.
    /// </summary>
    public bool beingInsideOneWayIsEnoughToTrigger;

    public float toCornerSpeed = 125;
    public float minDistTarget = 5;
    public CornerTriggerHandler.BehaviorType normalCornerBehavior;


    public bool playAnimMultipleTimeInARow = true;
    public float timeBetweenTwoAnim = 0.1f;

    public bool checkIfInJumpForCornerOneWay;
    [FormerlySerializedAs("minTimeInJumpForCorner")]
    public float minTimeInJumpForCornerOneWay = 0.08f;
    [FormerlySerializedAs("minimumJumpTimeBeforeBeingAbleToGrabC")]
    public float minTimeInJumpForCornerNormal = 0.35f;

    public float immunityGroundTime = 0.6f;
    public bool canClimbCornerWhenBack = true;

    public bool canClimbCornerWhenFalling = true;

    /// <summary>
    /// When true, passing a one-way needs a vertical velocity of zero or more.
    /// </summary>
    public bool needVelYUpToTakeOneWay = true;

    public float maxVelocityToTriggerCornerTrigger = 20;

    public float oneWayY_Limit = -0.35f;

    public CornerTriggerHandler.BehaviorType behaviorTypeOneWay = CornerTriggerHandler.BehaviorType.GoToTargetAndMove;

    public Vector2 targetOffet = Vector2.zero;

    /// <summary>
    /// Passed to PassOneWayTarget to place the one-way pass target.
    /// </summary>
    public float passOneWayTargetOffset = 0.25f;

    [Space]

    public float maxYDistanceToBeFalling = 0.3f;

    /// <summary>
    /// Squared and compared with the squared distance to the target in the falling test.
    /// </summary>
    public float maxDistanceToBeFalling = 1.5f;

    /// <summary>
    /// When true, up-two-block corners are kept as they are through the falling test, so they
    /// cannot become falling corners.
    /// </summary>
    public bool onlyAllowFallingCornerForOneBlock = true;

    [Space(2)]
    public bool checkBelowOrAboveTile = false;
    public int nbTileToCheckAboveForOneWay;
    public int nbTileToCheckBellowForOneWay;

    public int nbTileToCheckAboveForCorner;
    public int nbTileToCheckBellowForCorner;

    [Space]
    public bool passOneWayBasedOnPlayerDirection = false;

    [Tooltip("If true, player need to have at least X and Y input to trigger corner")]
    [Space(2)]
    public bool checkInputToCliffTriggerAir = true;
    public float minXInputToCliffTriggerAir = 0.3f;
    public float minYInputToCliffTriggerAir = 0.3f;
    public bool checkInputToCliffTrigger_Ground = true;
    public float minXInputToCliffTriggerGrounded = 0.3f;
    public float minYInputToCliffTriggerGrounded = 0.3f;
    public bool checkInputInClimb = true;
    /// <summary>
    /// Replaces the default -1 minimum X direction while the StickOnWall state is active.
    /// </summary>
    public float minXInputToCliffTrigger_FromClimb = 0.3f;
    public float minYInputToCliffTrigger_FromClimb = 0.3f;
    /// <summary>
    /// Squared before comparison in the player-direction test, so 0.1 becomes 0.01.
    /// </summary>
    public float tolerancePlayerDirection = 0.1f;
    [Tooltip("if true, allow player to be denied only if hitting last bloc of a oneway")]
    public bool checkNextBlockOneWay = true;
    public bool deniedCornerTriggerOnMultipleOneway = false;

    /// <summary>
    /// Turns on the stuck-feet lift at the end of OnFixedUpdate; cornerOneWayOffetY is the offset
    /// handed to the stuck test.
    /// </summary>
    public bool smallCornerTriggerToAvoidPlayerGettingStuckInsideOneWay = false;
    [Tooltip("offset added to player pos to potentially avoid weird behavior")]
    public float cornerOneWayOffetY = 0.1f;
    [Tooltip("strenght added for small corner trigger")]
    public float cornerOneWayStrength = 1.0f;

    [Tooltip("If true, when player leave a platform, this allow the player to be able to quickly go under the platform his currently sitting on")]
    public bool allowCornerTriggerToBeDisabledWhenLeavingGround = false;
    [Tooltip("The corner trigger isn t disable instantly, to allow the player to just turn back instant")]
    public float timeStillEnableAfterLeavingGround;
    [Tooltip("Time the corner trigger will be disable before being turn on again")]
    public float timeDisabled;
    public bool allowJumpToExitCornerTrigger = false;


    public Vector2 forceAddedAtStartJump = Vector2.zero;
}
