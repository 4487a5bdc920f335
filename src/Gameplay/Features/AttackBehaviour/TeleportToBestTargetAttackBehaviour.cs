/*
 * Teleports the owner next to the target currently chosen by TargetingHandler, as a one-time
 * attack step. TeleportToBestTarget reads BestTarget and computes a base spot from the target's
 * bounds and facing. It may drop that spot to the ground, then adds a direction-aware offset and
 * may clamp the result to free cells of the room grid. Finally it hands the point, a flag and a
 * facing direction to TeleportMoveHandler. Left and right are decided by comparing the x positions
 * of the target and the owner.
 */
using Magic.Helpers;
using UnityEngine;

public class TeleportToBestTargetAttackBehaviour : OneTimeAttackBehavior
{
    public UturnHandler uTurn;
    public PatternDetector pattern;
    public TargetingHandler targetingHandler;
    public GenericInputHandler inputHandler;
    public BaseControllerMovement moveHandler;
    public TeleportMoveHandler teleportHandler;

    #region PrivateFunctions

    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);
        TeleportToBestTarget(data as TeleportToBestTargetAttackData);
    }

    private void TeleportToBestTarget(TeleportToBestTargetAttackData data)
    {
        // Uses the last collected BestTarget; a reset target has a null controller, which ends the
        // attack without teleporting.
        var target = targetingHandler.BestTarget.controllerTarget;
        if (target == null)
        {
            return;
        }

        BaseControllerMovement targetMovement = null;
        UturnHandler targetUturn = null;

        // Either reference stays null when the target lacks that behavior. Later steps use
        // targetMovement in every case, and targetUturn for Front and Back, without null checks.
        target.TryGetSpecificBehavior(ref targetMovement);
        target.TryGetSpecificBehavior(ref targetUturn);

        // Equal x counts as the target being on the left.
        bool targetIsAtRight = target.Transform.position.x > moveHandler.transform.position.x;

        Vector2 teleportPos = GetTeleportDestination(data, targetMovement, targetUturn, targetIsAtRight);
        Vector2 offset = GetOffset(data, targetUturn, targetIsAtRight);
        Vector2 teleportPosWithOffset = teleportPos + offset;

        // Passes the offset point, the base point and the x offset so the correction can step from
        // the base point toward the offset side.
        teleportPos = GetCorrectedPosition(data, teleportPosWithOffset, teleportPos, offset.x);

        // Facing is decided from the final corrected point, so a correction that ends past the
        // target flips the forced direction.
        bool isAtRightAtEnd = targetMovement.transform.position.x > teleportPos.x;
        int forcedDirection = GetForcedDirectionOnTPEnd(data, isAtRightAtEnd);

        teleportHandler.DoTeleport(teleportPos, data.teleportFlag, forcedDirection);
    }

    private Vector2 GetTeleportDestination(TeleportToBestTargetAttackData data, BaseControllerMovement targetMovement, UturnHandler targetUturn, bool targetIsAtRight)
    {
        var teleportPos = Vector2.zero;

        switch (data.teleportPosition)
        {
            case TeleportToBestTargetAttackData.ETeleportPosition.Back:
                teleportPos = targetMovement.GetControllerBottomBack(targetUturn, true);
                // Pushes the point further behind the target by half the owner's width. For
                // example, a target facing right with its back point at x 10 and owner extents.x
                // 0.5 gives x 9.5.
                teleportPos.x += (targetUturn.GetSpriteDirection() > 0 ? -1 : 1) * moveHandler.GetBounds().extents.x;
                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.Down:
                teleportPos = targetMovement.GetControllerCenterBottom(true);
                // Places the owner fully below the target by subtracting the owner's full height.
                teleportPos.y -= moveHandler.GetBounds().size.y;
                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.Front:
                teleportPos = targetMovement.GetControllerBottomFront(targetUturn, true);
                teleportPos.x += (targetUturn.GetSpriteDirection() > 0 ? 1 : -1) * moveHandler.GetBounds().extents.x;
                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.Up:
                teleportPos = targetMovement.GetControllerTop(true);
                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.Cross:
            case TeleportToBestTargetAttackData.ETeleportPosition.NotCross:
                // Cross lands on the far side of the target and NotCross on the near side. For
                // example, with the target on the right, Cross gives +1 and NotCross gives -1.
                float direction = targetIsAtRight ?
                    (data.teleportPosition == TeleportToBestTargetAttackData.ETeleportPosition.Cross ? 1 : -1)
                    :
                    (data.teleportPosition == TeleportToBestTargetAttackData.ETeleportPosition.Cross ? -1 : 1);

                teleportPos = targetMovement.GetControllerBottom(false);
                if (data.useBounds)
                {
                    // Shifts by the target's half width plus the owner's half width so the two
                    // bounds only touch. For example, extents 1 and 0.5 in direction +1 add 1.5;
                    // without useBounds the point stays at the target's bottom.
                    teleportPos.x += direction * targetMovement.GetBounds().extents.x + direction * moveHandler.GetBounds().extents.x;
                }

                break;
        }

        if (data.teleportOnlyOnGround)
        {
            Vector3 teleportPos3 = teleportPos;
            int cptMax = 0;
            // Walks down one cell and one world unit per step until HasGroundUnder reports ground.
            // After 1000 steps it stops and keeps the point 1000 units lower.
            for (Vector2Int cellPos = pattern.room.myRoom.WorldToCell((Vector2)teleportPos3); !pattern.HasGroundUnder(cellPos, 0.5f, false) && cptMax < 1000; cptMax++)
            {
                cellPos.y--;
                teleportPos3.y--;
            }

            teleportPos = teleportPos3;
        }

        return teleportPos;
    }

    private Vector2 GetOffset(TeleportToBestTargetAttackData data, UturnHandler targetUturn, bool targetIsAtRight)
    {
        Vector2 offset = Vector2.zero;

        if (!data.useOffset)
        {
            return offset;
        }

        float xOffsetDirection = 1;

        // The x sign points away from the target on the chosen side, while Up and Down keep +1.
        // For example, NotCross with the target on the right turns an offset of (2,1) into (-2,1).
        switch (data.teleportPosition)
        {
            case TeleportToBestTargetAttackData.ETeleportPosition.Front:
                xOffsetDirection = targetUturn.GetSpriteDirection() > 0 ? 1 : -1;
                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.Back:
                xOffsetDirection = targetUturn.GetSpriteDirection() > 0 ? -1 : 1;
                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.Cross:
                {
                    if (targetIsAtRight)
                    {
                        xOffsetDirection = 1;
                    }
                    else
                    {
                        xOffsetDirection = -1;
                    }
                }

                break;
            case TeleportToBestTargetAttackData.ETeleportPosition.NotCross:
                {
                    if (targetIsAtRight)
                    {
                        xOffsetDirection = -1;
                    }
                    else
                    {
                        xOffsetDirection = 1;
                    }
                }
                break;
        }

        offset = new Vector2(data.offset.x * xOffsetDirection, data.offset.y);
        return offset;
    }

    private int GetForcedDirectionOnTPEnd(TeleportToBestTargetAttackData data, bool isAtRightAtEnd)
    {
        int forcedDirection = 0;

        // Returns +1 when the target is to the right of the final point and -1 otherwise; it stays
        // 0 when faceControllerAfterTP is off.
        if (data.faceControllerAfterTP)
        {
            if (isAtRightAtEnd)
            {
                forcedDirection = 1;
            }
            else
            {
                forcedDirection = -1;
            }
        }

        return forcedDirection;
    }

    private Vector2 GetCorrectedPosition(TeleportToBestTargetAttackData data, Vector2 teleportPos, Vector2 teleportWithoutOffset, float xOffset)
    {
        Vector2 correctedTeleportPos = teleportPos;

        if (!data.checkIfPositionIsValid)
        {
            return correctedTeleportPos;
        }

        // Steps cell by cell from the base cell toward the offset side. A cell counts as free when
        // IsOnGround is false and, if teleportOnlyOnGround is set, when HasGroundUnder is also
        // true. xOffset is added to the cell index as a number of cells.
        var offset = teleportPos - teleportWithoutOffset;
        var teleportCell = pattern.room.myRoom.WorldToCell(teleportWithoutOffset);
        var xMaxOffset = teleportCell.x + xOffset;
        bool conditionGround = data.teleportOnlyOnGround ? pattern.HasGroundUnder(teleportCell, 0.5f, true) : true;
        bool conditionWall = !pattern.IsOnGround(teleportCell, false);
        bool condition = conditionGround && conditionWall;
        var testCell = teleportCell;
        // Stops at the first cell that is not free or that reaches the limit. For example, with
        // base x 5, xOffset 3, all cells free and a positive offset, the steps visit 6, 7 and 8,
        // and 8 becomes teleportCell. If the base cell is not free, the loop never runs.
        while (condition)
        {
            // A zero x offset normalizes to 0 and steps left; the limit test then fails at once,
            // so the search ends one cell to the left.
            testCell.x += offset.normalized.x > 0 ? 1 : -1;
            conditionGround = data.teleportOnlyOnGround ? pattern.HasGroundUnder(testCell, 0.5f, true) : true;
            conditionWall = !pattern.IsOnGround(testCell, false);
            condition = conditionGround && conditionWall && (offset.x > 0 ? testCell.x < xMaxOffset : testCell.x > xMaxOffset);
            if (!condition)
            {
                teleportCell = testCell;
            }
        }

        // The y comes from the base cell's center, so offset.y is dropped whenever validity
        // checking is on.
        Vector2 correctedPosition = pattern.room.myRoom.CellToWorld(teleportCell, TextAnchor.MiddleCenter, false);
        // Moves half a cell back toward the base, onto the edge of the stopping cell that faces
        // the target.
        correctedPosition.x += offset.x > 0 ? -0.5f : 0.5f;
        correctedTeleportPos = correctedPosition;

        return correctedTeleportPos;
    }


    #endregion


    #region InterfaceFunctions

    /// <summary>
    /// Fills only unassigned references, searching from the hierarchy root so sibling behaviors are
    /// found.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (inputHandler == null)
        {
            inputHandler = transform.root.GetComponentInChildren<GenericInputHandler>();
        }
        if (pattern == null)
        {
            pattern = transform.root.GetComponentInChildren<PatternDetector>();
        }
        if (uTurn == null)
        {
            uTurn = transform.root.GetComponentInChildren<UturnHandler>();
        }
        if (teleportHandler == null)
        {
            teleportHandler = transform.root.GetComponentInChildren<TeleportMoveHandler>();
        }
        if (moveHandler == null)
        {
            moveHandler = transform.root.GetComponentInChildren<BaseControllerMovement>();
        }
        if (targetingHandler == null)
        {
            targetingHandler = transform.root.GetComponentInChildren<TargetingHandler>();
        }
    }

    #endregion
}
