/*
 * Moves an enemy toward a goal point and ends the move when it gets there, runs out of time or
 * stops moving. DoMoveToTarget copies a decision's settings and picks the goal: the nearest
 * player, a named or category scene target, or the targeting handler's best target. EffectiveMove
 * then stores the goal, resets the timer and switches the state machine to "MoveTo". While
 * IsMoving is set, each MoveToTargetFixedUpdate can refresh the goal, turn the sprite, count down
 * the timers and then either steer or call EndMove. EndMove restores the animation float, stops
 * movement, clears the per-move flags and can return to the previous state.
 */
using Magic.Helpers;
using Magic.RoomEditor;
using Magic.StateMachine;
using UnityEngine;

public class MoveToTargetBehaviour : MagicBehavior
{
    #region Variables
    /// <summary>
    /// Pairs flags with MoveToTargetData so the inspector can hold data per flag. EffectiveMove
    /// reads allData.DefaultData at the start of each move.
    /// </summary>
    [System.Serializable]
    public class MoveToTargetDataCouple : FlagDataCouple<MoveToTargetData>
    {

    }

    [System.Serializable]
    public class MoveToTargetDataCustomFlagToData : FlagToDataList<MoveToTargetData, MoveToTargetDataCouple>
    {

    }
    public MoveToTargetDataCustomFlagToData allData = new MoveToTargetDataCustomFlagToData();

    [HideInInspector]
    public BaseControllerMovement move;
    [HideInInspector]
    public ControllerAnimation animCtrl;
    [HideInInspector]
    public RoomChangeDetector roomDetector;
    [HideInInspector]
    public StateMachine stateMachine;
    [HideInInspector]
    public UturnHandler uturn;
    [HideInInspector]
    public EnemyShootTargetManager targetManager;
    [HideInInspector]
    public TargetingHandler targetHandler;
    [HideInInspector]
    public PatternDetector pattern;

    /// <summary>
    /// Goal in world space. It is overwritten every fixed step while updateTargetPos or
    /// refreshTargetDuringMove is set.
    /// </summary>
    protected Vector3 targetPosition;
    protected bool updateTargetPos;
    protected bool getTargetGroundPos;
    protected bool useHorizontalTargetPos;
    protected bool useVerticalTargetPos;
    protected Vector3 targetOffset;
    protected int forcePositionAfterMove = 0;
    protected bool overlapSpeed = false;
    /// <summary>
    /// Speeds passed to NormalMovement only while overlapSpeed is true. Otherwise -1 is passed for
    /// both speed arguments.
    /// </summary>
    protected Vector2 newSpeed;
    /// <summary>
    /// Zero or less means no time limit. When it is positive, timer counts down from it.
    /// </summary>
    protected float maxMoveDuration = 0;
    protected bool stopIfMotionless = false;
    protected MoveToTargetDecision.MotionlessParam motionlessParam;
    protected MoveToTargetData currentMoveData;
    protected bool uturnOnMovementDirection = true;
    protected float timer = 0;
    /// <summary>
    /// Sprite direction to face when the move ends. 0 leaves the current facing.
    /// </summary>
    protected int endMoveDirection;
    /// <summary>
    /// Arrival distance. 0 falls back to 0.5 units, compared as a squared value of 0.25.
    /// </summary>
    protected float detectionRadius;
    protected bool refreshTargetDuringMove;
    /// <summary>
    /// Set while the checked velocity axes read zero. motionlessTimer then counts down from
    /// maxMotionlessDuration.
    /// </summary>
    private bool isMotionless = false;
    private float motionlessTimer;

    protected bool changeMoveAnim;
    protected int animParam;
    /// <summary>
    /// Animator float value from before the move. EndMove writes it back.
    /// </summary>
    protected float previousAnimIndex;

    #endregion

    /// <summary>
    /// True from EffectiveMove until EndMove, and it gates all per-step work.
    /// </summary>
    public bool IsMoving { get; protected set; }

    public virtual void MoveToTargetFixedUpdate()
    {
        if (!IsMoving)
        {
            return;
        }

        if (updateTargetPos)
        {
            // Re-reads the nearest player every step, with the same offset, axis and ground-snap
            // rules as at the start.
            targetPosition = GetNearestPlayerPosition();
        }
        // Runs after the player refresh, so the handler's best target wins when both flags are
        // set.
        if (refreshTargetDuringMove && targetHandler.BestTarget.objectTarget != null)
        {
            targetPosition = targetHandler.BestTarget.objectTarget.transform.position;
        }
        // Converting to Vector2 drops z, so distance and direction use only x and y.
        Vector2 toTargetVector = targetPosition - move.GetControllerCenter();
        if (uturnOnMovementDirection)
        {
            uturn.MeshDirectionChoose(toTargetVector.x, toTargetVector.y, 1f, false, true);
        }
        if (maxMoveDuration > 0)
        {
            timer -= Time.fixedDeltaTime;
        }
        UpdateMotionlessTimer();
        // Example: a radius of 2 compares the squared distance against 4. A radius of 0 compares
        // it against 0.25, so the move stops within 0.5 units.
        float actualDetectionRadius = detectionRadius != 0f ? detectionRadius * detectionRadius : 0.25f;
        // Arrival, an elapsed time limit (only when maxMoveDuration is positive) or a motionless
        // spell longer than maxMotionlessDuration each end the move with a return to the previous
        // state.
        if (toTargetVector.sqrMagnitude < actualDetectionRadius || (maxMoveDuration > 0 && timer < 0) || (isMotionless && motionlessTimer < 0f))
        {
            EndMove(true);
        }
        else
        {
            // The direction is normalized, so the step does not grow with distance. Only the speed
            // arguments decide how fast the enemy moves.
            move.NormalMovement(toTargetVector.normalized.x, toTargetVector.normalized.y, overlapSpeed ? newSpeed.x : -1f, overlapSpeed ? newSpeed.y : -1f);
        }
    }

    /// <summary>
    /// The first fixed step with zero velocity on the checked axes arms motionlessTimer at
    /// maxMotionlessDuration. Each later still step subtracts fixedDeltaTime. Example: 0.5 seconds
    /// at a 0.02 step goes below zero after roughly 25 more still steps. Any step with motion
    /// clears isMotionless, so the next still spell restarts from the full duration.
    /// </summary>
    private void UpdateMotionlessTimer()
    {
        if (stopIfMotionless)
        {

            // An axis whose check is off counts as still. With both checks off, every step counts
            // as motionless.
            if ((!motionlessParam.checkX) || (motionlessParam.checkX && move.Velocity.x == 0f))
            {
                if ((!motionlessParam.checkY) || (motionlessParam.checkY && move.Velocity.y == 0f))
                {
                    if (isMotionless)
                    {
                        motionlessTimer -= Time.fixedDeltaTime;
                    }
                    else
                    {
                        isMotionless = true;
                        motionlessTimer = motionlessParam.maxMotionlessDuration;
                    }
                    return;
                }
            }
        }
        if (isMotionless)
        {
            isMotionless = false;
        }
    }

    /// <summary>
    /// Ends an active move with false, so EndMove asks for no state transition while this state is
    /// being left.
    /// </summary>
    public void OnExitStateMove()
    {
        
        if (IsMoving)
        {
            EndMove(false);
        }
    }
    public virtual void EndMove(bool transitionToPreviousState = true)
    {
        // Turns the sprite only when a forced end direction is set and it differs from the current
        // facing.
        if(endMoveDirection != 0)
        {
            if(uturn.GetSpriteDirection() != endMoveDirection)
            {
                uturn.MeshDirectionChoose(endMoveDirection, 0, 1f, false, true);
            }
        }
        if (changeMoveAnim)
        {
            animCtrl.SetFloat(animParam, previousAnimIndex);
        }
        // Zero direction and zero speeds stop the controller.
        move.NormalMovement(0, 0, 0, 0);
        IsMoving = false;
        if (transitionToPreviousState)
        {
            // Returns to the state that was active before "MoveTo".
            stateMachine.TransitionTo(stateMachine.GetPreviousStateName());
        }
        // Clears the per-move refresh flags, so a later move that does not set them keeps a fixed
        // goal. getTargetGroundPos is reset instead at the start of DoMoveToTarget.
        updateTargetPos = false;
        refreshTargetDuringMove = false;
        forcePositionAfterMove = 0;
        isMotionless = false;
    }

    /// <summary>
    /// Shared by every goal source. It does not touch the refresh, axis or speed settings; those
    /// come from the caller. The state transition is requested before IsMoving becomes true.
    /// </summary>
    public void EffectiveMove(Vector3 position, float maximumMoveDuration = 0f, float targetDetectionRadius = 0f, int forceDirection = 0)
    {
        maxMoveDuration = maximumMoveDuration;
        timer = maxMoveDuration;
        targetPosition = position;
        currentMoveData = allData.DefaultData;
        detectionRadius = targetDetectionRadius;
        endMoveDirection = forceDirection;
        stateMachine.TransitionTo("MoveTo");
        IsMoving = true;
    }

    /// <summary>
    /// Copies the decision's speed, motionless, u-turn and animation settings before picking a
    /// goal, because the goal methods and the fixed update read them.
    /// </summary>
    public void DoMoveToTarget(MoveToTargetDecision data)
    {
        getTargetGroundPos = false;
        isMotionless = false;
        overlapSpeed = data.overrideSpeed;
        newSpeed = data.speed;
        stopIfMotionless = data.stopIfMotionless;
        motionlessParam = data.motionlessParam;
        uturnOnMovementDirection = data.doUTurn;
        changeMoveAnim = data.changeMoveAnim;
        if (data.changeMoveAnim)
        {
            // The current value is read before the move index is written, so EndMove can restore
            // it.
            animParam = Animator.StringToHash(data.animMoveParam);
            previousAnimIndex = animCtrl.GetFloat(animParam);
            animCtrl.SetFloat(animParam, data.animMoveIndex);
        }
        switch (data.moveType)
        {
            case MoveToTargetDecision.MoveType.ToTarget:
                useHorizontalTargetPos = data.useHorizontalPos;
                useVerticalTargetPos = data.useVerticalPos;
                switch (data.targetType)
                {
                    // Under ToTarget, the Player target type starts no move.
                    case MoveToTargetDecision.TargetType.Player:
                        break;
                    case MoveToTargetDecision.TargetType.Name:
                        DoMoveToTargetByName(data.target, data.randomTarget, data.currentRoom, data.detectionRadius, data.maxMoveDuration, data.forceDirection);
                        break;
                    case MoveToTargetDecision.TargetType.Category:
                        DoMoveToTargetByCategory(data.target, data.randomTarget, data.currentRoom, data.detectionRadius, data.maxMoveDuration, data.forceDirection);
                        break;
                    case MoveToTargetDecision.TargetType.TargetHandler:
                        // A forced refresh rebuilds the handler's candidates before BestTarget is
                        // read, using the decision's refresh data when it has any.
                        if (data.ForceRefreshTarget)
                        {
                            if(data.dataForTargetRefresh == null)
                            {
                                targetHandler.CollectTargets();
                            } else
                            {
                                targetHandler.CollectTargets(data.dataForTargetRefresh);
                            }
                        }
                        refreshTargetDuringMove = data.refreshTargetDuringMove;
                        DoMoveToTargetWithTargetHandler(data.detectionRadius, data.maxMoveDuration, data.forceDirection);
                        break;
                    default:
                        break;
                }

                break;
            case MoveToTargetDecision.MoveType.ToPlayer:

                // Set before DoMoveToNearestPlayer, because GetNearestPlayerPosition reads
                // getTargetGroundPos when it builds the first goal.
                updateTargetPos = data.updatePlayerPos;
                getTargetGroundPos = data.getPlayerGroundUnderPos;
                DoMoveToNearestPlayer(data.offset, data.useHorizontalPos, data.useVerticalPos, data.detectionRadius, data.maxMoveDuration, data.forceDirection);

                break;
        }
    }
    #region Move To Target Methods

    //Move to the nearest player
    public void DoMoveToNearestPlayer(Vector2 offset, bool useHorizontalPos, bool useVerticalPos, float targetDetectionRadius = 0f, float maximumMoveDuration = 0f, int forceDirection = 0)
    {
        // Without a target manager no move starts, and IsMoving keeps its value.
        if (targetManager == null)
        {
            return;
        }

        // Axis flags and offset must be stored before GetNearestPlayerPosition, which reads them.
        useHorizontalTargetPos = useHorizontalPos;
        useVerticalTargetPos = useVerticalPos;
        forcePositionAfterMove = forceDirection;
        targetOffset = offset;
        Vector3 target = GetNearestPlayerPosition();
        EffectiveMove(target, maximumMoveDuration, targetDetectionRadius, forceDirection);
    }


    /// <summary>
    /// Builds the goal from the nearest player's position, after any ground snap. A disabled axis
    /// keeps the enemy's own center on that axis, z comes from the controller, and the offset is
    /// added. Example: player at (10, 4), center at (2, 1), horizontal only, offset (0, 0.5) gives
    /// (10, 1.5, z).
    /// </summary>
    private Vector3 GetNearestPlayerPosition()
    {
        Vector3 target = targetManager.GetPositionOfNearestPlayer();
        //if desired can put the position of the target to the target nearest ground.
        if (getTargetGroundPos)
        {
            // If the player's cell is not ground, only y is replaced, using the ground coordinate
            // the pattern detector finds under that cell.
            Vector2Int cells = pattern.room.myRoom.WorldToCell(new Vector2(target.x, target.y));
            TileData cell = pattern.room.myRoom.GetGroundTileAtCoords(cells.x, cells.y);
            if (!pattern.IsAnyGround(cell.type))
            {
                target.y = pattern.GetGroundCoordVectorUnder(cells, 25f, false).y;
            }
        }

        return new Vector3(useHorizontalTargetPos ? target.x : move.GetControllerCenter().x, useVerticalTargetPos ? target.y : move.GetControllerCenter().y, controller.transform.position.z) + targetOffset;
    }

    #endregion

    #region Others Targets

    public void DoMoveToTargetByName(string targetName, bool random, bool currentRoom, float targetDetectionRadius = 0f, float maximumMoveDuration = 0f, int forceDirection = 0)
    {
        // currentRoom limits the search to the detector's room; otherwise null is passed. If no
        // target is found, no move starts.
        InGamePositionTarget target = SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByName(targetName, currentRoom, currentRoom ? roomDetector.myRoom : null);
        if (target)
        {
            EffectiveMove(target.transform.position, maximumMoveDuration, targetDetectionRadius, forceDirection);
        }
    }

    public void DoMoveToTargetByCategory(string targetCategory, bool random, bool currentRoom, float targetDetectionRadius = 0f, float maximumMoveDuration = 0f, int forceDirection = 0)
    {
        // random picks any match in the category rather than the plain category lookup.
        InGamePositionTarget target = random ? SingletonMagic<InGamePositionTargetManager>.singleton.GetRandomTargetByCategory(targetCategory,currentRoom, currentRoom ? roomDetector.myRoom : null) : SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByCategory(targetCategory, currentRoom, currentRoom ? roomDetector.myRoom : null);
        if (target)
        {
            EffectiveMove(target.transform.position, maximumMoveDuration, targetDetectionRadius, forceDirection);
        }
    }

    public void DoMoveToTargetWithTargetHandler(float targetDetectionRadius = 0f, float maximumMoveDuration = 0f, int forceDirection = 0)
    {
        if(targetHandler == null)
        {
            MagicDebug.DebugLogError("Target handler is null");
        }
        // BestTarget is used as it stands, and a move starts only if it holds an object.
        TargetingHandler.Target target = targetHandler.BestTarget;
        if (target.objectTarget)
        {
            EffectiveMove(target.objectTarget.transform.position, maximumMoveDuration, targetDetectionRadius, forceDirection);
        }
    }
    #endregion

    /// <summary>
    /// Fills only the references left unassigned, taking them from the controller's children, so
    /// values set in the inspector are kept.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
        if (animCtrl == null)
        {
            animCtrl = controller.GetComponentInChildren<ControllerAnimation>();
        }
        if (roomDetector == null)
        {
            roomDetector = controller.GetComponentInChildren<RoomChangeDetector>();
        }
        if (stateMachine == null)
        {
            stateMachine = controller.GetComponentInChildren<StateMachine>();
        }
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if (targetManager == null)
        {
            targetManager = controller.GetComponentInChildren<EnemyShootTargetManager>();
        }
        if(targetHandler == null)
        {
            targetHandler = controller.GetComponentInChildren<TargetingHandler>();
        }
        if(pattern == null)
        {
            pattern = controller.GetComponentInChildren<PatternDetector>();
        }
    }
}
