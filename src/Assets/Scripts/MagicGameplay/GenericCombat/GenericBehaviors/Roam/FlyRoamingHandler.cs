/*
 * Drives a flying enemy's idle roaming each fixed step. It pauses for a random time, then either
 * patrols left and right around its spawn point or travels between target points. Patrol turns
 * happen at walls or past a random distance from spawn. Target travel follows a curved path whose
 * speed and sideways offset come from curves. Turning goes through the U-turn handler: while a
 * U-turn runs, or on the step a facing change is requested, no roaming movement happens. Flag
 * changes reload the data and restart roaming through InitRoaming.
 */
using MagicLib;
using System.Collections.Generic;
using UnityEngine;

public class FlyRoamingHandler : CombatBehavior, IOnEnable, IFlagable, IDuplicable
{
    [System.Serializable]
    public class FlyRoamingCouple : FlagDataCouple<FlyRoamingData>
    {
    }
    [System.Serializable]
    public class FlyRoamingFlagToData : FlagToDataList<FlyRoamingData, FlyRoamingCouple>
    {
    }

    public FlyRoamingFlagToData allData = new FlyRoamingFlagToData();

    public FlyControllerMovement move = null;
    public PlayerDetectorBehavior playerDetect = null;
    public UturnHandler uturn = null;
    public WallCheckController walls = null;
    public PatternDetector patternDetector = null;

    /// <summary>
    /// -1 or 1 for left or right.
    /// </summary>
    private float currentDir = 0;
    private float lastDist = 0;
    private float waitTime = 0;
    private int currentIndexTarget = 0;
    private InGamePositionTarget currentTarget = null;

    /// <summary>
    /// Start point of the current leg; target progress is measured from here.
    /// </summary>
    private Vector2 posOnLastChangeTarget;

    public bool onlyCheckTargetsInRoom = true;
    private List<InGamePositionTarget> allTargets = new List<InGamePositionTarget>();

    /// <summary>
    /// Seconds since the last wall turn; wall turns need at least one second between them.
    /// </summary>
    private float changeDirectionCD = 0;

    public virtual void OnEnableBehavior()
    {
        InitRoaming();
        // The starting side is random. InitRoaming runs first, so a target pick may have set a
        // direction that this line replaces.
        currentDir = Random.value < 0.5f ? -1 : 1;
    }

    public void InitRoaming()
    {
        move.SetRotation(Quaternion.identity);
        move.SetRotationDirectTransform(Quaternion.identity);
        uturn.ResetUturn();
        lastDist = FlyRoamingData.GetDistance(allData.CurrentData.roamingType);
        waitTime = Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);


        allTargets.Clear();
        if (allData.CurrentData.roamingType == FlyRoamingData.RoamingType.Targets)
        {
            for (int i = 0; i < allData.CurrentData.targetCategories.Length; i++)
            {
                // Targets in the pattern room are always gathered; other targets are added only
                // when onlyCheckTargetsInRoom is false.
                allTargets.AddRange(SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetsByCategory(allData.CurrentData.targetCategories[i], true, patternDetector.room.myRoom));
                if (!onlyCheckTargetsInRoom)
                {
                    allTargets.AddRange(SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetsByCategory(allData.CurrentData.targetCategories[i], false, null));
                }
            }
            currentIndexTarget = Random.Range(0, allTargets.Count);
            SetTarget();
        }
    }

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<FlyControllerMovement>();
        }
        if (playerDetect == null)
        {
            playerDetect = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if (walls == null)
        {
            walls = controller.GetComponentInChildren<WallCheckController>();
        }

        if (patternDetector == null)
        {
            patternDetector = controller.GetComponentInChildren<PatternDetector>();
        }
    }

    public virtual void RoamingFixedUpdate()
    {
        if (allData.CurrentData.roamingType == FlyRoamingData.RoamingType.NoMove)
        {
            return;
        }
        else if (uturn.IsPerformingUturn())
        {
            return;
        }
        else
        {
            // Requests facing toward currentDir every step. It returns true when the facing
            // changed, and that step moves nothing.
            bool hasChangedDir = uturn.MeshDirectionChoose(currentDir, 0, move.allData.CurrentData.speedXHandle.GetValue(controller));
            if (waitTime <= 0)
            {
                if (!hasChangedDir)
                {
                    if (allData.CurrentData.roamingType == FlyRoamingData.RoamingType.Targets)
                    {
                        TargetsRoaming();
                    }
                    else
                    {
                        ClassicRoaming();
                    }
                }

            }
            else
            {
                // The pause counts down in fixed steps; movement resumes once it reaches zero or
                // below.
                waitTime -= Time.fixedDeltaTime;
            }
        }
    }

    private void TargetsRoaming()
    {
        // With no target set, for example an empty target list, the flyer holds still.
        if (!currentTarget)
        {
            return;
        }
        
        Vector2 targetPosition = currentTarget.transform.position;

        Vector2 currentPosition = move.GetTransformPosition();

        Vector2 direction = targetPosition - currentPosition;

        Vector2 avrDir = targetPosition - posOnLastChangeTarget;

        Vector2 projection = (Vector2)Vector3.Project(currentPosition - posOnLastChangeTarget, avrDir) + posOnLastChangeTarget - posOnLastChangeTarget;

        // Progress along the leg as a fraction. Example: leg length 10 and position projected 4
        // along it give 0.4, which drives both curves.
        float velocity = projection.magnitude / avrDir.magnitude;

        float currentSpeedMoveMultiplier = allData.CurrentData.targetToTargetSpeedCurve.Evaluate(velocity);
        float speedXMove = allData.CurrentData.overrideMoveSpeedX;
        float speedYMove = allData.CurrentData.overrideMoveSpeedY;
        if (speedXMove < 0)
        {
            speedXMove = move.allData.CurrentData.speedXHandle.GetValue(controller);
        }
        if (speedYMove < 0)
        {
            // The vertical fallback reads speedY from the fly data, while the horizontal one reads
            // the base speed handle.
            speedYMove = move.allFlyData.CurrentData.speedY;
        }

        float offsetAttractToTarget = allData.CurrentData.perpandicularFromDirectionToTargetMove.Evaluate(velocity);

        // Unit vector perpendicular to the leg, within the 2D plane. The curve value sets how far
        // the aim point is pushed sideways from the target.
        Vector2 offset = Vector3.Cross(avrDir, Vector3.forward).normalized;

        direction = targetPosition + offset * offsetAttractToTarget - (Vector2)move.GetTransformPosition();


        float dist = direction.sqrMagnitude;
        // The target counts as reached within 0.15 units, since 0.15 squared is 0.0225.
        if (dist < 0.0225f)
        {
            ChangeTarget();
        }
        else
        {
            move.NormalMovement(direction.normalized.x, direction.normalized.y, currentSpeedMoveMultiplier * speedXMove, currentSpeedMoveMultiplier * speedYMove);
        }
    }

    private void ChangeTarget()
    {
        int lastIndex = currentIndexTarget;
        // Redraws until the index differs. With one target the same target is reused.
        while(currentIndexTarget == lastIndex && allTargets.Count > 1)
        {
            currentIndexTarget = Random.Range(0, allTargets.Count);
        }
        SetTarget();
    }

    private void SetTarget()
    {
        // Also resets the pause, faces the target, and records the leg's start point.
        if(currentIndexTarget < allTargets.Count)
        {
            waitTime = Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);
            currentTarget = allTargets[currentIndexTarget];
            currentDir = Mathf.Sign(currentTarget.transform.position.x - move.GetTransformPosition().x);
            uturn.MeshDirectionChoose(currentDir, 0, move.allData.CurrentData.speedXHandle.GetValue(controller));
            posOnLastChangeTarget = move.GetPosition();
        }
    }

    private void ClassicRoaming()
    {
        changeDirectionCD += Time.fixedDeltaTime;

        // Turns at a wall only when the path ahead is blocked and the path behind is free, no
        // U-turn is running, the sprite already faces currentDir, and at least one second has
        // passed since the last wall turn.
        if (allData.CurrentData.checkWalls && walls && walls.HasWallFront && !walls.HasWallBack && !uturn.IsPerformingUturn() && uturn.GetSpriteDirection() == currentDir && changeDirectionCD >= 1)
        {
            ChangeDirection();
            changeDirectionCD = 0;
        }
        else if (allData.CurrentData.roamingType != FlyRoamingData.RoamingType.WallToWall
            && Mathf.Sign(move.GetTransformPosition().x - playerDetect.SpawnPos.x) == currentDir
            && Mathf.Abs(move.GetTransformPosition().x - playerDetect.SpawnPos.x) > lastDist)
        {
            ChangeDirection();
        }

        if(allData.CurrentData.forceFixedHighDuringRoaming && patternDetector && patternDetector.room && patternDetector.room.myRoom)
        {
            Vector2Int currentCell = patternDetector.room.myRoom.WorldToCell((Vector2)move.GetControllerCenter());
            // When the check reports true, an upward move at the climb speed is added. The
            // horizontal move below still runs in the same step.
            if(patternDetector.CheckGroundUnderWithDistance(currentCell, Random.Range(allData.CurrentData.flyHighDuringRoaming.x, allData.CurrentData.flyHighDuringRoaming.y), 0.5f))
            {
                MoveToFixedHigh(currentDir);
            }
        }
        MoveToTarget(currentDir);
    }

    private void ChangeDirection()
    {
        // Each turn redraws the patrol distance and the pause, so the flyer stops briefly after
        // turning.
        currentDir *= -1;
        lastDist = FlyRoamingData.GetDistance(allData.CurrentData.roamingType);
        waitTime = Random.Range(allData.CurrentData.minMaxTimeWaitBetweenMoves.x, allData.CurrentData.minMaxTimeWaitBetweenMoves.y);
        uturn.MeshDirectionChoose(currentDir, 0, move.allData.CurrentData.speedXHandle.GetValue(controller));
    }

    private void MoveToTarget(float dir)
    {
        move.NormalMovement(dir, 0, allData.CurrentData.overrideMoveSpeedX, allData.CurrentData.overrideMoveSpeedY);
    }

    private void MoveToFixedHigh(float dir)
    {
        move.NormalMovement(dir, 1, allData.CurrentData.overrideMoveSpeedX, allData.CurrentData.speedYOverrideToGoFixedHigh);
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
        InitRoaming();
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

    /// <summary>
    /// Roaming cannot be chosen while a U-turn is in progress.
    /// </summary>
    public override bool CanChoose()
    {
        return !uturn.IsPerformingUturn();
    }
}
