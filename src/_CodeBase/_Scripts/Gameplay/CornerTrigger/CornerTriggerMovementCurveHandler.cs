/*
 * Moves the player through a corner climb by easing from a start point toward the corner target,
 * using separate X and Y curves. StartCornerTriggerHandling picks the movement data for the corner
 * type and records the start point. It may also play a climb animation and lock normal movement
 * for disableInputTime. Each Update or FixedUpdate, as the data selects, then advances the eased
 * position until movingTime has passed and calls StopCornerTriggerHandling. Stopping releases the
 * movement lock, may push the player sideways from input, and keeps CanPerformCornerTrigger false
 * for customTime when that option is set.
 */
using Magic.Helpers;
using System.Collections;
using UnityEngine;

public abstract class CornerTriggerMovementCurveHandler : CornerTriggerPatternHandler
{
    [Space]
    public CornerTriggerMovementData normalTriggerMovementData;
    public CornerTriggerMovementData fallingTriggerMovementData;
    public CornerTriggerMovementData oneBlocTriggerMovementData;
    public CornerTriggerMovementData onewayTriggerMovementData;
    public CornerTriggerMovementData stairwayTriggerMovementData;

    CornerTriggerType currentCornerType;

    CornerTriggerMovementData currentCornerMovementData;

    /// <summary>
    /// Seconds since the handling began. It is reset at each start and advanced by the delta of
    /// whichever loop drives CustomUpdateCorner.
    /// </summary>
    float ellapsedTime;

    Vector3 startPosition;

    Vector3 newPos;

    Coroutine inputCoroutine;

    #region Base Override

    /// <summary>
    /// Answers false; this handler's animation is instead chosen in StartCornerTriggerHandling from
    /// the movement data.
    /// </summary>
    protected override bool ManageBaseAnimation()
    {
        return false;
    }

    #endregion

    #region CornerTrigger

    public override bool StartCornerTriggerHandling(Vector2 target, CornerTriggerHandler.BehaviorType behavior = CornerTriggerHandler.BehaviorType.GoToTarget, CornerTriggerHandler.CornerTriggerType type = CornerTriggerHandler.CornerTriggerType.Nothing)
    {
        // The base result is not used; this override returns true once the data is set up.
        base.StartCornerTriggerHandling(target, behavior, type);

        currentCornerType = type;
        currentCornerMovementData = GetCornerMovementDataFromType(type);

        ellapsedTime = 0f;

        // Stocke la position de départ
        if (currentCornerMovementData.moveType == CornerTriggerMovementData.MovementType.TeleportTo || currentCornerMovementData.moveType == CornerTriggerMovementData.MovementType.MoveTowardsTarget)
        {
            // TeleportTo and MoveTowardsTarget start the curve from the transform position;
            // InstantMoveTo starts from the mover's own position.
            startPosition = mov.GetTransformPosition();
        }
        else if (currentCornerMovementData.moveType == CornerTriggerMovementData.MovementType.InstantMoveTo)
        {
            startPosition = mov.GetPosition();
        }

        if (currentCornerMovementData.useCustomAnimation)
        {
            anim.SetFloat(AnimToHashCode.climbType, currentCornerMovementData.indexAnimation);
            anim.PlayAnim(AnimToHashCode.grabCorner, 0);
        }

        if(currentCornerMovementData.disableInputTime > 0)
        {
            // CanPerformNormalMovement works as a counter. This decrement is matched by exactly
            // one increment: in ReenableNormalMovement, or in StopCornerTriggerHandling if the
            // stop comes first, which also stops the coroutine so it cannot add a second time.
            mov.CanPerformNormalMovement -= 1;
            inputCoroutine = StartCoroutine(ReenableNormalMovement());
        }

        return true;
    }

    IEnumerator ReenableNormalMovement()
    {
        yield return new WaitForSeconds(currentCornerMovementData.disableInputTime);
        mov.CanPerformNormalMovement += 1;
        inputCoroutine = null;
    }

    public override void FixedUpdateCornerHandling()
    {
        if (!currentCornerMovementData.useUpdateInsteadOfFixedUpdate)
            CustomUpdateCorner();
    }

    public override void UpdateCornerHandling()
    {
        if (currentCornerMovementData.useUpdateInsteadOfFixedUpdate)
            CustomUpdateCorner();
    }

    void CustomUpdateCorner()
    {
        // A zero target is treated as no target. Nothing moves and nothing stops, but the elapsed
        // time below still advances.
        if (CurrentTarget != Vector2.zero)
        {
            FixedUpdateCornerTriggerParameter();
            // The curves are sampled at the elapsed time before this frame's increment, so the
            // first call places the player at the curve values for t = 0.
            CalculateNewPosWithCurve(startPosition, CurrentTarget, ellapsedTime);
            switch (currentCornerMovementData.moveType)
            {
                case CornerTriggerMovementData.MovementType.TeleportTo:
                    mov.TeleportTo(newPos);
                    break;
                case CornerTriggerMovementData.MovementType.MoveTowardsTarget:
                    mov.MoveTowardsTarget(newPos, -1, -1, 1, true, false, true);
                    break;
                case CornerTriggerMovementData.MovementType.InstantMoveTo:
                    mov.InstantMoveTo(newPos);
                    break;
            }
            Debug.DrawRay(newPos, Vector2.up * 3, Color.blue);

            // With movingTime 0.2 and a fixed step of 0.02, the stop comes on roughly the eleventh
            // call, once the elapsed time reaches 0.2; that call's position already used the
            // clamped end of the curves.
            if (ellapsedTime >= currentCornerMovementData.movingTime)
            {
                StopCornerTriggerHandling();
            }
        }
        if (currentCornerMovementData.useUpdateInsteadOfFixedUpdate)
            ellapsedTime += Time.deltaTime;
        else
            ellapsedTime += Time.fixedDeltaTime;
    }

    CornerTriggerMovementData GetCornerMovementDataFromType(CornerTriggerType type)
    {
        switch (type)
        {
            case CornerTriggerType.NormalFromBelowCorner:
                return normalTriggerMovementData;
            case CornerTriggerType.FallingCorner:
                return fallingTriggerMovementData;
            case CornerTriggerType.OneBlocCorner:
                return oneBlocTriggerMovementData;
            case CornerTriggerType.OneWayCorner:
                return onewayTriggerMovementData;
            case CornerTriggerType.StairWayCorner:
                return stairwayTriggerMovementData;
            default:
                // Nothing, UpTwoBlock and any other unlisted type fall back to the one-way data.
                return onewayTriggerMovementData;
        }
    }

    void CalculateNewPosWithCurve(Vector3 start, Vector3 end, float time)
    {
        // Elapsed time is normalised to 0..1 over movingTime, and each curve's output scales how
        // far along its axis the position is. Example: start (0,0), target (2,3) and 0.1 s of 0.2
        // give t 0.5; if the X curve returns 0.5 and the Y curve 0.8, newPos is (1, 2.4).
        time = Mathf.Clamp01(time / currentCornerMovementData.movingTime);

        float xTime = currentCornerMovementData.movementXCurve.Evaluate(time);
        float yTime = currentCornerMovementData.movementYCurve.Evaluate(time);

        newPos.x = start.x + ((end.x - start.x) * xTime);
        newPos.y = start.y + ((end.y - start.y) * yTime);

        // Depth is kept from the start point, since the target is only a 2D point.
        newPos.z = start.z;
    }


    public override void StopCornerTriggerHandling(bool fromExitState = false, bool nextStateIsGrabCorner = false)
    {
        // Ending before the lockout expires releases the movement counter here, so the decrement
        // made at start is not left unbalanced.
        if(inputCoroutine != null)
        {
            StopCoroutine(inputCoroutine);
            mov.CanPerformNormalMovement += 1;
            inputCoroutine = null;
        }

        if (fromExitState)
        {
            // Snaps the controller vertically so its y equals the target's y, leaving x as is.
            controller.transform.position += Vector3.up * (CurrentTarget.y - controller.transform.position.y);
        }
        if(currentCornerType != CornerTriggerType.StairWayCorner)
        {

            // Except on stairways, a horizontal input above 0.3 adds a push of forceMov along the
            // input's sign only. For example, input -0.6 with forceMov 1 gives (-1, 0).
            if (Mathf.Abs(inputHandler.GenericData.Horizontal) > 0.3f)
            {
                Vector2 dir = (Vector2.right * inputHandler.GenericData.Horizontal).normalized;
                mov.AddInstantMovement(dir * currentCornerMovementData.forceMov);
            }
        }

        base.StopCornerTriggerHandling(fromExitState, nextStateIsGrabCorner);

        wallCheckController.RefreshWalls();

        // Corner triggering is blocked right after exit, then re-enabled either at once or after
        // customTime through MagicUtility.RunAfter.
        CanPerformCornerTrigger = false;
        if (currentCornerMovementData.useCustomTimeForExit)
        {
            MagicUtility.RunAfter(() =>
            {
                CanPerformCornerTrigger = true;
            }, currentCornerMovementData.customTime);
        }
        else
        {
            CanPerformCornerTrigger = true;
        }
    }

    #endregion

}
