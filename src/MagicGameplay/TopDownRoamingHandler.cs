/*
 * Drives a top-down wandering character around the position it had when enabled. It moves in a
 * random direction, stops when the path ahead is blocked or a roaming time runs out, then waits a
 * random pause and picks a new direction. RoamingFixedUpdate advances this each step, and
 * InitRoaming resets it. After a lost target, a timer keeps the character from switching to its
 * surprised state and can switch off player detection until the timer passes. Per-flag
 * TopDownRoamingData supplies all timings, chosen through SetThisFlags.
 */
using UnityEngine;
using Sirenix.Serialization;
using Magic;
using Magic.Helpers;
using System.Collections.Generic;
using Magic.StateMachine;
using Sirenix.OdinInspector;

public class TopDownRoamingHandler : MagicBehavior, IOnEnable, IFlagable, IDuplicable
{
    [System.Serializable]
    public class Couple : FlagDataCouple<TopDownRoamingData> { }
    [System.Serializable]
    public class FlagToData : FlagToDataList<TopDownRoamingData, Couple> { }

    public TopDownControllerMovement move;
    public UturnHandler uturn;

    public FlagToData allData = new FlagToData();
    public StateMachine statemachine;
    public PlayerDetectorBehavior playerDetect;
    public PatternDetector pattern;
    /// <summary>
    /// Anchor recorded in OnEnableBehavior; directions are biased back toward it.
    /// </summary>
    Vector2 basePos;
    Vector2 currentTarget;

    Vector2 currentDir;
    /// <summary>
    /// Pause left before moving again. While it is positive the character stands still.
    /// </summary>
    float waitTime;
    bool canChangeToSuprisedState = true;
    bool canMove = true;
    public bool CanChangeToSurprisedState => canChangeToSuprisedState;
    float timeBeforeNBeforeCanChangeToSurprised;
    bool firstTimeEnable;
    /// <summary>
    /// Time spent moving in the current direction, compared with currentRoamingTime.
    /// </summary>
    float timeSinceCheck;
    float currentRoamingTime;

    public void OnEnableBehavior()
    {
        // The anchor is taken before InitRoaming, because RefreshCurrentDir compares against it.
        if (move != null)
        {
            basePos = move.GetTransformPosition();
        }
        InitRoaming(true);
        if (move) move.DesiredSpeedX = 0f;

        // Optionally freezes movement for a while after spawning; otherwise movement is allowed at
        // once.
        if (allData.CurrentData.preventMovementAtSpawn)
            EffectiveCanMove(allData.CurrentData.cantMoveAtStartTimer);
        else canMove = true;

        timeSinceCheck = 0f;

    }

    public void InitRoaming(bool fromInit = false)
    {
        // Forces the state machine and animation back to Roaming only when detection is set to
        // cancel the attack loop on losing the player.
        if (playerDetect && playerDetect.allData.CurrentData.CancelAttackLoopWhenPlayerDetectionEnd)
        {
            if (!statemachine.IsStateActive("Roaming"))
            {
                statemachine.TransitionTo("Roaming");
            }
            uturn.animationContr.PlayAnim("Roaming", 0);
        }

        currentTarget = basePos;
        uturn.ResetUturn();
        RefreshCurrentDir();
        // Each roaming session draws its own duration from the data.
        currentRoamingTime = allData.CurrentData.GetTime();
        if (firstTimeEnable)
        {
            waitTime = Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);
            firstTimeEnable = false;
        }
        if (move != null&&allData.CurrentData.timeDesiredSpeed0WhenInitRoaming > 0)
        {
            move.DesiredSpeedX = 0f;
            // Speed is held at zero for the configured time, then ResetDesSpeed sets it to 1.
            MagicUtility.RunAfter(ResetDesSpeed, allData.CurrentData.timeDesiredSpeed0WhenInitRoaming);
        }
        // The surprised state is blocked unless the delay after losing a target is zero.
        canChangeToSuprisedState = allData.CurrentData.timeBeforeSuprisedAfterLoosingTarget == 0f;

        // Detection is switched off only on a real return to roaming, not on the first call from
        // OnEnableBehavior.
        if (!canChangeToSuprisedState && playerDetect && !fromInit)
        {
            if (allData.CurrentData.disablePlayerDetectionWhenNotRoaming)
            {
                playerDetect.DetectionEnable = false;
            }
        }

        timeBeforeNBeforeCanChangeToSurprised = 0f;

    }
    private void RefreshCurrentDir()
    {
        Vector2 curPos = move.GetPosition();
        if (curPos == basePos)
        {
            // At the anchor, one of four diagonals is picked, with each component ±1 and the
            // vector left unnormalized.
            currentDir = new Vector2(Random.value < 0.5f ? -1f : 1f,
                Random.value < 0.5f ? -1f : 1f);
        }
        else
        {
            // Away from the anchor, each axis gets a random size in [0,1) with its sign pointing
            // back toward the anchor; equal coordinates count as positive. For example, from
            // (3,-1) with anchor (0,0) and draws 0.6 and 0.8, the result is (-0.6,0.8). If both
            // draws are 0, normalized yields the zero vector.
            var xDir = Random.value * (curPos.x > basePos.x ? -1f : 1f);
            var yDir = Random.value * (curPos.y > basePos.y ? -1f : 1f);

            currentDir = new Vector2(xDir, yDir).normalized;
        }
    }
    private void ResetDesSpeed()
    {
        if (move)
        {
            move.DesiredSpeedX = 1f;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<TopDownControllerMovement>();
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
        if (pattern == null)
        {
            pattern = controller.transform.root.GetComponentInChildren<PatternDetector>();
        }
    }

    public void RoamingFixedUpdate()
    {
        if (waitTime <= 0)
        {
            // Moves only when no U-turn is running and MeshDirectionChoose returns false for the
            // current direction.
            if (!uturn.IsPerformingUturn() && !uturn.MeshDirectionChoose(currentDir.x, currentDir.y, move.allData.CurrentData.speedXHandle.GetValue(controller), false, false))
            {
                timeSinceCheck += Time.fixedDeltaTime;
                MoveToTarget(currentDir);

                // Checks for ground or a wall between the position and one direction-length ahead.
                if (pattern.HasGroundOrWallBetweenTwoPoint(move.GetPosition(), (Vector2)move.GetPosition() + currentDir, false))
                {
                    ChangeDirection();
                    // Returning early skips the surprised-timer update for this step.
                    return;
                }
                else
                {
                    if(timeSinceCheck > currentRoamingTime)
                    {
                        ChangeDirection();
                        return;
                    }
                }
            }
        }
        else
        {
            if (move)
            {
                move.DesiredSpeedX = 0f;
            }
            waitTime -= Time.fixedDeltaTime;
            // Waiting keeps the roaming clock at zero, so the roaming time counts only from when
            // movement resumes.
            timeSinceCheck = 0;
        }

        if (!canChangeToSuprisedState)
        {
            // Once the delay passes, the surprised state is allowed and detection is switched back
            // on.
            if(timeBeforeNBeforeCanChangeToSurprised > allData.CurrentData.timeBeforeSuprisedAfterLoosingTarget)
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
    public void ChangeDirection()
    {
        RefreshCurrentDir();
        waitTime = Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);

        // With uturnOnlyAfterPause set, the turn is left to RoamingFixedUpdate once the wait ends.
        if (!allData.CurrentData.uturnOnlyAfterPause)
        {
            uturn.MeshDirectionChoose(currentDir.x, currentDir.y, move.allData.CurrentData.speedXHandle.GetValue(controller), false, false);
        }
        if (move)
        {
            move.DesiredSpeedX = 0f;
        }
        timeSinceCheck = 0;
    }

    public void MoveToTarget(Vector2 dir)
    {
        if (canMove)
        {
            // Skipped while movement is frozen by EffectiveCanMove; overrideMoveSpeed comes from
            // the current data.
            move.NormalMovement(dir.x, dir.y, allData.CurrentData.overrideMoveSpeed);
        }
    }

    private void EffectiveCanMove(float timer)
    {
        canMove = false;
        // MagicUtility.RunAfter sets canMove back after timer.
        MagicUtility.RunAfter(() => { canMove = true; }, timer);
    }

    #region FLAG
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
    #endregion
}
