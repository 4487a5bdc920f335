/*
 * Decides whether a target lies inside, or outside, a box projected from its owner in the
 * direction the owner's sprite faces, and can also require an unblocked line of sight across the
 * ground layer. Init caches the owner's movement and facing behaviors, and may draw a random
 * amount for each owner that widens or narrows the horizontal window. CheckRange mirrors the
 * window by facing, applies that random amount, tests the target point against strict bounds and,
 * when enabled, raycasts. CanBeDoneNow and CouldBeDoneInFuture run the same test, and Init must
 * run before either so the owner behaviors and random value exist.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdvancedRangeConditionData : GenericCombatDecisionConditionData
{
    /// <summary>
    /// Per-owner cache; CheckRange replaces currentTarget and targetMove whenever the evaluated
    /// target changes.
    /// </summary>
    public class AdvancedRangeConditionTempData : ConditionTempData
    {
        public float currentRangeX;
        public float currentRangeY;
        public float currentCooldown;

        public MagicCustomController currentTarget;
        public ControllerMovement targetMove;
        public ControllerMovement ownerMove;
        public UturnHandler ownerUturn;
    }

    public enum RangeCheckType
    {
        InRange,
        NotInRange
    }

    public enum ControllerCenter { Center, CenterTop, CenterBottom}

    public bool useRandom = false;
    /// <summary>
    /// Bounds for the per-owner random amount, which widens the horizontal window on both sides for
    /// InRange and narrows it for NotInRange.
    /// </summary>
    public Vector2 randomRangeX = Vector2.zero;

    /// <summary>
    /// Min and max horizontal distance ahead of the owner's reference point; it is mirrored when
    /// the owner faces left. rangeY is a vertical offset pair that is never mirrored.
    /// </summary>
    public Vector2 rangeX;
    public Vector2 rangeY;

    public RangeCheckType check;
    /// <summary>
    /// Smallest gap Init tries to keep between the random values of different owners that share
    /// this asset.
    /// </summary>
    public float minimalDiffBetweenRandom = 0.3f;

    public bool raycastTowardsPlayer;
    /// <summary>
    /// Tags of ground-layer colliders that do not block the line-of-sight raycast.
    /// </summary>
    public string[] canSeeThroughTags;

    [Tooltip("Controller point used as center of range area")]
    public ControllerCenter controllerCenterPoint;
    [Tooltip("Target point used to check if in range area")]
    public ControllerCenter targetCenterPoint;

    /// <summary>
    /// Shared by every owner that uses this asset and keyed by owner, so Init can keep a new random
    /// value away from the other owners' values.
    /// </summary>
    private Dictionary<MagicCustomController, float> currentRandomRangeX = new Dictionary<MagicCustomController, float>();

    /// <summary>
    /// Hit buffer reused by every CheckIfVisible call.
    /// </summary>
    private List<RaycastHit2D> allHits = new List<RaycastHit2D>();
    private ContactFilter2D filter = new ContactFilter2D() {useLayerMask = true };


    public override Type TempDataType
    {
        get
        {
            return typeof(AdvancedRangeConditionTempData);
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is AdvancedRangeConditionTempData))
        {
            return;
        }

        AdvancedRangeConditionTempData rangeData = (data as AdvancedRangeConditionTempData);

        owner.TryGetSpecificBehavior(ref rangeData.ownerMove);
        owner.TryGetSpecificBehavior(ref rangeData.ownerUturn);

        // Limits the line-of-sight raycast to the Ground layer.
        filter.SetLayerMask(1 << LayerMask.NameToLayer("Ground"));

        
        // Removes the owner's previous value first, so a new draw is not compared against the
        // owner's own old value.
        currentRandomRangeX.Remove(owner);
        if (useRandom)
        {
            int count = 0;
            float newRandom;
            bool randomDiffEnough;
            // Draws again while the value lies closer than minimalDiffBetweenRandom to any other
            // owner's value, for at most 100 tries; after that the last draw is kept. Example:
            // another owner holds 1.0 and the gap is 0.3, so a draw of 1.2 (diff 0.2) is redrawn
            // and 1.5 is accepted.
            do
            {
                randomDiffEnough = false;
                newRandom = UnityEngine.Random.Range(randomRangeX.x, randomRangeX.y);
                foreach (float previousRange in currentRandomRangeX.Values)
                {
                    if (Mathf.Abs(previousRange - newRandom) < minimalDiffBetweenRandom)
                    {
                        randomDiffEnough = true;
                    }
                }
                count++;
            } while (randomDiffEnough && count < 100) ;



            currentRandomRangeX[owner] = newRandom;
        }        
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        return CouldBeDoneInFuture(data, target);
    }

    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is AdvancedRangeConditionTempData))
        {
            return false;
        }

        AdvancedRangeConditionTempData rangeData = (data as AdvancedRangeConditionTempData);
        return CheckRange(rangeData, target);
    }

    private bool CheckRange(AdvancedRangeConditionTempData data, MagicCustomController target)
    {
        // Looks up the target's movement behavior only when the target changes or nothing is
        // cached yet.
        if (data.currentTarget == null || data.targetMove == null || data.currentTarget != target)
        {
            data.currentTarget = target;
            target.TryGetSpecificBehavior(ref data.targetMove);
        }

        Vector2 controllerPos = GetControllerCenterPoint(data.ownerMove);
        Vector2 targetPos = GetPoint(data.targetMove, targetCenterPoint);

        Vector2 xRange;

        // Looks the value up with ownerMove.controller, which must be the same owner used as the
        // key in Init, or the Dictionary indexer throws KeyNotFoundException.
        float currentRandomX = useRandom ? currentRandomRangeX[data.ownerMove.controller] : 0;
        // Facing right: the window reaches forward from the reference point. Example: x=10 and
        // rangeX=(1,4) give (11,14).
        if (data.ownerUturn.GetSpriteDirection() == 1) // Right
        {
            float startX = controllerPos.x + rangeX.x;
            float endX = controllerPos.x + rangeX.y;

            if (useRandom)
            {
                // InRange widens the window by the random amount on both sides and NotInRange
                // shrinks it; with a random amount of 0.5 the example window becomes (10.5,14.5)
                // or (11.5,13.5).
                if (check == RangeCheckType.InRange)
                {
                    startX -= currentRandomX;
                    endX += currentRandomX;
                }
                else
                {
                    startX += currentRandomX;
                    endX -= currentRandomX;
                }
            }

            xRange = new Vector2(startX, endX);

        }
        else
        {
            // Facing left: the window is mirrored behind the reference point, so x=10 and
            // rangeX=(1,4) give (6,9); the random amount is applied the same way.
            float startX = controllerPos.x - rangeX.y;
            float endX = controllerPos.x - rangeX.x;
            if (useRandom)
            {
                if (check == RangeCheckType.InRange)
                {
                    startX -= currentRandomX;
                    endX += currentRandomX;
                }
                else
                {
                    startX += currentRandomX;
                    endX -= currentRandomX;
                }
            }
            xRange = new Vector2(startX, endX);
        }

        Vector2 yRange = new Vector2(controllerPos.y + rangeY.x, controllerPos.y + rangeY.y);

        // All four bounds are strict, so a target exactly on an edge counts as out of range.
        bool isInRange = xRange.x < targetPos.x && xRange.y > targetPos.x && yRange.x < targetPos.y && yRange.y > targetPos.y;

        // Because && short-circuits, the raycast runs only when the range test has already passed.
        return ((check == RangeCheckType.InRange && isInRange) || (check == RangeCheckType.NotInRange && !isInRange))
           && (!raycastTowardsPlayer || CheckIfVisible(data,  data.targetMove));
    }

    /// <summary>
    /// Turns the configured owner reference point into a position; Center is also the fallback.
    /// </summary>
    private Vector3 GetControllerCenterPoint(ControllerMovement controller)
    {
        switch (controllerCenterPoint)
        {
            case ControllerCenter.CenterTop:    return controller.GetControllerTop(true);
            case ControllerCenter.CenterBottom: return controller.GetControllerBottom(true);
            case ControllerCenter.Center:
            default:                            return controller.GetControllerCenter();
        }
    }

    /// <summary>
    /// Same mapping as GetControllerCenterPoint, but for the point passed in; CheckRange uses it
    /// for the target.
    /// </summary>
    private Vector3 GetPoint(ControllerMovement controller, ControllerCenter point)
    {
        switch (point)
        {
            case ControllerCenter.CenterTop:    return controller.GetControllerTop(true);
            case ControllerCenter.CenterBottom: return controller.GetControllerBottom(true);
            case ControllerCenter.Center:
            default:                            return controller.GetControllerCenter();
        }
    }

    /// <summary>
    /// Choosing this decision changes no state.
    /// </summary>
    public override bool Choose(ConditionTempData data)
    {
        return true;
    }

    /// <summary>
    /// Returns false at the first ground-layer hit that blocks the segment from owner to target.
    /// Colliders used by effectors are skipped, and so are colliders whose tag is in
    /// canSeeThroughTags.
    /// </summary>
    private bool CheckIfVisible(AdvancedRangeConditionTempData data, ControllerMovement playerMove)
    {
        Vector3 currentCenter = GetControllerCenterPoint(data.ownerMove);
        // Both ends of the ray use controllerCenterPoint, so the target end follows the owner's
        // setting and not targetCenterPoint.
        Vector2 dirToTarget = GetControllerCenterPoint(playerMove) - currentCenter;
        // Turned on for this cast so a ground collider that overlaps the start point is reported;
        // it is set to false right after.
        Physics2D.queriesStartInColliders = true;

        // The cast stops at the distance between owner and target, so ground beyond the target is
        // ignored.
        int count = Physics2D.Raycast(currentCenter, dirToTarget, filter, allHits, dirToTarget.magnitude);
        Physics2D.queriesStartInColliders = false;
        for (int i = 0; i < count; i++)
        {
            // A RaycastHit2D converts to true only when it hit a collider.
            if (allHits[i])
            {
                if (!allHits[i].collider.usedByEffector)
                {
                    // With no see-through tags, every non-effector hit blocks sight.
                    if (canSeeThroughTags.Length > 0)
                    {
                        bool catchTags = false;
                        for (int j = 0; j < canSeeThroughTags.Length; j++)
                        {
                            if (allHits[i].collider.tag == canSeeThroughTags[j])
                            {
                                catchTags = true;
                                break;
                            }
                        }

                        if (!catchTags)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                   
                }

            }
           
        }
        return true;
    }
}
