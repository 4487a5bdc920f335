/*
 * Tests whether the target is near the owner, either inside a circle or inside separate horizontal
 * and vertical limits. Init caches the owner's movement and, in Xy mode, draws the two limits
 * once. CheckRange measures from the owner's center plus offsetStartCheckPoint to the target's
 * center, and fails whenever the target has no movement behavior. Choose records the time of
 * selection.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public class SimpleRangeConditionData : GenericCombatDecisionConditionData
{
    public class SimpleRangeConditionTempData : ConditionTempData
    {
        public float lastTimeAttacked;
        public float currentRangeX;
        public float currentRangeY;

        public MagicCustomController currentTarget;
        public ControllerMovement targetMove;
        public ControllerMovement ownerMove;
    }

    public enum RangeType { Xy, CircleRange}

    public RangeType type;

    /// <summary>
    /// Circle radius; only CircleRange uses it.
    /// </summary>
    public float range;

    /// <summary>
    /// Bounds from which Init draws the Xy limits.
    /// </summary>
    public Vector2 rangeX;
    public Vector2 rangeY;
    /// <summary>
    /// Added to the owner's center before measuring; Vector2.Distance drops its z, and the Xy test
    /// reads only x and y.
    /// </summary>
    public Vector3 offsetStartCheckPoint;

    public override Type TempDataType
    {
        get
        {
            return typeof(SimpleRangeConditionTempData);
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is SimpleRangeConditionTempData))
        {
            return;
        }

        SimpleRangeConditionTempData simpleRangeData = (data as SimpleRangeConditionTempData);

        owner.TryGetSpecificBehavior(ref simpleRangeData.ownerMove);

        // CircleRange uses the fixed range, so no limits are drawn for it.
        if(type == RangeType.Xy)
        {
            simpleRangeData.currentRangeX = UnityEngine.Random.Range(rangeX.x, rangeX.y);
            simpleRangeData.currentRangeY = UnityEngine.Random.Range(rangeY.x, rangeY.y);
        }


    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        return CouldBeDoneInFuture(data, target);
    }
    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is SimpleRangeConditionTempData))
        {
            return false;
        }
        SimpleRangeConditionTempData simpleRangeData = (data as SimpleRangeConditionTempData);
        return CheckRange(simpleRangeData, target);
    }

    private bool CheckRange(SimpleRangeConditionTempData simpleRangeData, MagicCustomController target)
    {
        // The target's movement is looked up again only when the target changes; a null target
        // skips the lookup.
        if (simpleRangeData.currentTarget == null || simpleRangeData.targetMove == null || simpleRangeData.currentTarget != target)
        {
            simpleRangeData.currentTarget = target;
            // Unity's bool conversion also treats a destroyed target as false.
            if (target)
            {
                target.TryGetSpecificBehavior(ref simpleRangeData.targetMove);
            }
        }

        if(simpleRangeData.targetMove)
        {
            // The Xy test is the same on both sides and ignores facing: with owner x 10, offset x
            // 1 and currentRangeX 2, a target x strictly between 9 and 13 passes, as long as the y
            // test passes too.
            if ((type == RangeType.CircleRange && Vector2.Distance((simpleRangeData.ownerMove.GetControllerCenter() + offsetStartCheckPoint), simpleRangeData.targetMove.GetControllerCenter()) < range)
                || (type == RangeType.Xy 
                && (Mathf.Abs((simpleRangeData.ownerMove.GetControllerCenter().x  + offsetStartCheckPoint.x) - simpleRangeData.targetMove.GetControllerCenter().x) < simpleRangeData.currentRangeX) 
                && (Mathf.Abs((simpleRangeData.ownerMove.GetControllerCenter().y + offsetStartCheckPoint.y) - simpleRangeData.targetMove.GetControllerCenter().y) < simpleRangeData.currentRangeY)))
            {
                return true;
            }
        }

        return false;
        
    }

    public override bool Choose(ConditionTempData data)
    {
        if(!(data is SimpleRangeConditionTempData))
        {
            return false;
        }
        SimpleRangeConditionTempData simpleData = (data as SimpleRangeConditionTempData);
        // Records when this decision was selected.
        simpleData.lastTimeAttacked = Time.time;

        return true;
    }
}
