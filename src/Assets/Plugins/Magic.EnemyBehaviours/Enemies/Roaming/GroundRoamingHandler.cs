/*
 * Patrols a ground enemy back and forth around the point where it was enabled. InitRoaming picks a
 * starting direction, random or set by cliffs, and a travel distance, and can hold desired speed
 * at zero or block movement for a while. Each fixed step without a pending wait turns the sprite,
 * moves or stands at a wall or cliff, and reverses at an obstacle or past the distance from base.
 * A reversal starts a random pause, during which desired speed is held at zero. The same step
 * counts the delay after which the surprised state is allowed and player detection is switched
 * back on.
 */
using DG.Tweening;
using Magic.Helpers;
using Magic.StateMachine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundRoamingHandler : CombatBehavior, IOnEnable, IFlagable, IDuplicable
{
    #region Variables

    [System.Serializable]
    public class GroundRoamingCouple : FlagDataCouple<GroundRoamingData>
    {
    }

    [System.Serializable]
    public class GroundRoamingFlagToData : FlagToDataList<GroundRoamingData, GroundRoamingCouple>
    {

    }

    public GroundRoamingFlagToData allData = new GroundRoamingFlagToData();
    [HideInInspector]
    public GroundControllerMovement move;
    [HideInInspector]
    public UturnHandler uturn;
    [HideInInspector]
    public WallCheckController walls;
    [HideInInspector]
    public StateMachine statemachine;
    [HideInInspector]
    public PlayerDetectorBehavior playerDetect;
    /// <summary>
    /// False while the delay after losing a target is still running.
    /// </summary>
    public bool CanChangeToSurprisedState
    {
        get
        {
            return canChangeToSuprisedState;
        }
    }

    /// <summary>
    /// Center of the roaming range, captured on enable.
    /// </summary>
    private Vector2 basePos;
    private Vector2 currentTarget;
    private float currentDir;
    /// <summary>
    /// How far from basePos the enemy may go before reversing. It is re-rolled at every direction
    /// change.
    /// </summary>
    private float lastDist;
    /// <summary>
    /// Remaining pause before movement resumes.
    /// </summary>
    private float waitTime;

    private bool canChangeToSuprisedState = true;
    /// <summary>
    /// Counts up since InitRoaming, toward timeBeforeSuprisedAfterLoosingTarget.
    /// </summary>
    private float timeBeforeNBeforeCanChangeToSurprised = 0f;
    private bool firstTimeEnable = false;
    /// <summary>
    /// Time spent moving since the last pause or turn. It limits how long walls are refreshed every
    /// step.
    /// </summary>
    private float timeSinceCheck;
    [HideInInspector]
    public GroundControllerMovementClassic groundMove;

    private bool canMove = true;
    #endregion

    #region Behaviour Behaviour
    public void OnEnableBehavior()
    {
        if (move != null)
        {
            // basePos must be set before InitRoaming, which copies it into currentTarget.
            basePos = move.GetTransformPosition();
        }
        InitRoaming(true);
        if (groundMove)
        {
            groundMove.DesiredSpeedX = 0;
        }
        // Spawn block: movement stays off for cantMoveAtStartTimer seconds via EffectiveCanMove.
        if (allData.CurrentData.preventMovementAtSpawn)
        {
            EffectiveCanMove(allData.CurrentData.cantMoveAtStartTimer);
        }
        else
        {
            canMove = true;
        }
        timeSinceCheck = 0f;
    }

    public void InitRoaming(bool fromInit = false)
    {
        //if any initialisation need to be executed if the behaviour is refresh, it must be in initRoaming.
        if (playerDetect && playerDetect.allData.CurrentData.CancelAttackLoopWhenPlayerDetectionEnd)
        {
            statemachine.TransitionTo("RoamingState");
            uturn.animationContr.PlayAnim("Roaming");
        }
        currentTarget = basePos;


        uturn.ResetUturn();
        walls.RefreshWalls();

        // A random direction is drawn first, then the cliff checks override it. The back-cliff
        // check runs last, so it wins when both are present. Example: facing 1 with a cliff in
        // front gives -1.
        currentDir = UnityEngine.Random.value < 0.5f ? -1f : 1f;
        if (walls.HasCliffFront)
        {
            currentDir = -1f * uturn.GetSpriteDirection();
        }
        if (walls.HasCliffBack)
        {
            currentDir = 1f * uturn.GetSpriteDirection();
        }
        

        lastDist = allData.CurrentData.GetDistance(allData.CurrentData.roamingType);
        if (firstTimeEnable)
        {
            waitTime = UnityEngine.Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);
            firstTimeEnable = false;
        }
        // Desired speed is held at 0 for the configured time, then ResetDesSpeed sets it to 1.
        if (groundMove != null && allData.CurrentData.timeDesiredSpeed0WhenInitRoaming > 0)
        {
            groundMove.DesiredSpeedX = 0;
            MagicUtility.RunAfter(ResetDesSpeed, allData.CurrentData.timeDesiredSpeed0WhenInitRoaming);
        }
        // The surprised state is allowed at once only when the delay is exactly 0. Otherwise
        // detection may be switched off, but not during the enable call, where fromInit is true.
        canChangeToSuprisedState = allData.CurrentData.timeBeforeSuprisedAfterLoosingTarget == 0;
        if (!canChangeToSuprisedState && playerDetect && !fromInit && allData.CurrentData.disablePlayerDetectionWhenNotRoaming)
        {
            playerDetect.DetectionEnable = false;
        }
        timeBeforeNBeforeCanChangeToSurprised = 0f;
    }

    void ResetDesSpeed()
    {
        if (groundMove)
        {
            groundMove.DesiredSpeedX = 1;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<GroundControllerMovement>();
        }
        if (walls == null)
        {
            walls = controller.GetComponentInChildren<WallCheckController>();
        }
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if (statemachine == null)
        {
            statemachine = controller.transform.root.GetComponentInChildren<StateMachine>();
        }
        if (playerDetect == null)
        {
            playerDetect = controller.transform.root.GetComponentInChildren<PlayerDetectorBehavior>();
        }
        if (groundMove == null)
        {
            groundMove = controller.transform.root.GetComponentInChildren<GroundControllerMovementClassic>();
        }
    }
    #endregion

    #region Roaming Method

    //This method apply the roaming in the state move
    public void RoamingFixedUpdate()
    {
        // A Static type skips all movement, but the surprised countdown below still runs.
        if (allData.CurrentData.roamingType != GroundRoamingData.RoamingType.Static)
        {
            if (waitTime <= 0f)
            {
                // Moves only when allowed, not mid u-turn, and when MeshDirectionChoose returns
                // false for the current direction. A true result skips this step's movement.
                if (canMove && !uturn.IsPerformingUturn() && !uturn.MeshDirectionChoose(currentDir, 0, move.allData.CurrentData.speedXHandle.GetValue(controller), false))
                {
                    timeSinceCheck += Time.fixedDeltaTime;
                    // Walls are refreshed every step only during the first stopRefreshWallAfter
                    // seconds after a pause or turn.
                    if (timeSinceCheck < allData.CurrentData.stopRefreshWallAfter)
                    {
                        walls.RefreshWalls();
                    }
                    if (walls.HasWallOrCliffFront)
                    {
                        // Direction 0 keeps the enemy in place while a wall or cliff is ahead.
                        MoveToTarget(0);
                        
                    }
                    else
                    {
                        MoveToTarget(currentDir);
                    }
                    bool hasChanged = false;

                    // Reverses only once the sprite already faces currentDir, so a blocked front
                    // does not flip the direction again while a turn is pending.
                    if (walls && !uturn.IsPerformingUturn() && walls.HasWallOrCliffFront && uturn.GetSpriteDirection() == currentDir)
                    {
                        ChangeDirection();
                        hasChanged = true;
                    }
                    // Example: base x 0, currentDir 1, lastDist 3. At x 3.2 the enemy is on the
                    // right side and more than 3 away, so it reverses. Vector2.Distance includes
                    // height. OneBlock skips this test and turns only at walls or cliffs.
                    if (!hasChanged && allData.CurrentData.roamingType != GroundRoamingData.RoamingType.OneBlock && Mathf.Sign(move.GetTransformPosition().x - basePos.x) == currentDir && Vector2.Distance(move.GetTransformPosition(), basePos) > lastDist)
                    {
                        ChangeDirection();
                    }
                }
            }
            else
            {
                if (groundMove)
                {
                    // During a pause, desired speed is forced to 0 every step.
                    groundMove.DesiredSpeedX = 0f;
                }

                waitTime -= Time.fixedDeltaTime;
                if (waitTime <= 0f)
                {
                    // Walls are refreshed on the step the pause ends, so the first move after it
                    // uses current data.
                    walls.RefreshWalls();
                }
                timeSinceCheck = 0f;
            }
        }
        if (!canChangeToSuprisedState)
        {

            // Once the elapsed time exceeds the configured delay, the surprised state is allowed
            // again and player detection is re-enabled.
            if (timeBeforeNBeforeCanChangeToSurprised > allData.CurrentData.timeBeforeSuprisedAfterLoosingTarget)
            {
                canChangeToSuprisedState = true;
                if (playerDetect)
                {
                    playerDetect.DetectionEnable = true;
                }
            }
            else
            {
                timeBeforeNBeforeCanChangeToSurprised += Time.deltaTime;
            }
        }
    }

    //Changes the direction of the move and takes care about uturn.
    public void ChangeDirection()
    {

        // Flips the direction, draws a new range and starts a random pause. With
        // uturnOnlyAfterPause set, the sprite is not turned here; the roaming step turns it
        // through MeshDirectionChoose after the pause.
        currentDir *= -1f;

        lastDist = allData.CurrentData.GetDistance(allData.CurrentData.roamingType);

        waitTime = UnityEngine.Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);

        if (!allData.CurrentData.uturnOnlyAfterPause)
        {
            uturn.MeshDirectionChoose(currentDir, 0f, move.allData.CurrentData.speedXHandle.GetValue(controller), false);
        }
        if (groundMove)
        {
            groundMove.DesiredSpeedX = 0;
        }
        timeSinceCheck = 0f;

    }

    //call the normal move at the right direction given in parameters
    public void MoveToTarget(float dir)
    {
        if (canMove)
        {
            // The override speed applies to x, and -1 is passed for y. Nothing moves while canMove
            // is false.
            move.NormalMovement(dir, 0f, allData.CurrentData.overrideMoveSpeed, -1f);
        }
    }

    //Apply the effectiveCanMove when the bool canMove is false
    void EffectiveCanMove(float timer)
    {
        // Blocks movement now and schedules its re-enable after timer seconds.
        canMove = false;
        MagicUtility.RunAfter(() => { canMove = true; }, timer);
    }

    #endregion

    #region Unity Functions
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public override void CombatFixedUpdate()
    {
        RoamingFixedUpdate();
    }

    public override void CombatUpdate()
    {
    }

    public override void ExitBehaviour()
    {
    }
    #endregion

    #region Pause State
    public override bool CanChoose()
    {
        // This behaviour is not offered for choice while a u-turn is in progress.
        return !uturn.IsPerformingUturn();
    }
    #endregion

}
