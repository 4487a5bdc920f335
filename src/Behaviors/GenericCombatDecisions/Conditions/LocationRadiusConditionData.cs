/*
 * Tests whether a point lies inside or outside a circle around a reference position. Init caches
 * the owner's movement and draws the radius once from [radius.x, radius.y]; for InGameTarget it
 * also looks the named scene target up once. CheckRadius takes the reference position from
 * locationType and the tested point from targetToCheck, and compares the squared distance with the
 * squared radius. Any exception is logged and the check returns false.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public class LocationRadiusConditionData : GenericCombatDecisionConditionData
{
    public class LocationRadiusConditionTempData : ConditionTempData
    {
        public float currentRadius;

        public MagicCustomController currentTarget;
        public ControllerMovement targetMove;
        public ControllerMovement ownerMove;
        public InGamePositionTarget currentInGameTarget;
    }

    public enum LocationType { LocalPosition, InGameTarget, Player }
    public enum TargetType { Player, Self }
    public enum RadiusTest { InRadius, OutsideRadius}

    public TargetType targetToCheck;
    public LocationType locationType;

    /// <summary>
    /// When true, the InGameTarget lookup by name is limited to the owner's room.
    /// </summary>
    public bool inSameRoom = true;
    public string inGameTargetName;
    /// <summary>
    /// Offset added to the owner's center for LocalPosition; facing does not mirror it.
    /// </summary>
    public Vector3 localPosition;

    /// <summary>
    /// Bounds for the radius drawn in Init; the default (5,5) always gives 5.
    /// </summary>
    public Vector2 radius = new Vector2(5,5);
    public RadiusTest check;

    public override Type TempDataType
    {
        get
        {
            return typeof(LocationRadiusConditionTempData);
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is LocationRadiusConditionTempData))
        {
            return;
        }

        LocationRadiusConditionTempData radiusData = (data as LocationRadiusConditionTempData);

        owner.TryGetSpecificBehavior(ref radiusData.ownerMove);

        // Drawn once for each Init, so the radius stays the same until the condition is
        // initialized again.
        radiusData.currentRadius = UnityEngine.Random.Range(radius.x, radius.y);

        if (locationType == LocationType.InGameTarget)
        {
            // Looked up only here; CheckRadius never refreshes it.
            radiusData.currentInGameTarget = SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByName(inGameTargetName, inSameRoom, owner);
        }
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        return CouldBeDoneInFuture(data, target);
    }
    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        LocationRadiusConditionTempData radiusData = (data as LocationRadiusConditionTempData);
        if(radiusData == null)
        {
            return false;
        }

        return CheckRadius(radiusData, target);
    }

    public bool CheckRadius(LocationRadiusConditionTempData data, MagicCustomController target)
    {
        // The target's movement behavior is cached and looked up again only when the target
        // changes.
        if (data.currentTarget == null || data.targetMove == null || data.currentTarget != target)
        {
            data.currentTarget = target;
            target.TryGetSpecificBehavior(ref data.targetMove);
        }

        Vector2 targetPos = Vector2.zero;
        Vector2 comparePos =  Vector2.zero;

        try {

            switch (locationType)
            {
                case LocationType.LocalPosition:
                    comparePos = (data.ownerMove.GetControllerCenter() + localPosition);
                    break;
                case LocationType.InGameTarget:
                    // When the scene target is missing, an error is logged on every check and
                    // comparePos stays at (0,0), so the test still runs against the world origin.
                    if (data.currentInGameTarget == null)
                    {
                        MagicDebug.DebugLogError("Current InGame target was not found for LocationRadius!" , target);
                    } else
                    {
                        comparePos = data.currentInGameTarget.transform.position;
                    } 
                        

                    break;
                // Player uses the center of the evaluated target.
                case LocationType.Player: comparePos = data.targetMove.GetControllerCenter(); break;
            }

            switch (targetToCheck)
            {
                case TargetType.Player: targetPos = data.targetMove.GetControllerCenter(); break;
                case TargetType.Self: targetPos = data.ownerMove.GetControllerCenter(); break;
            }

            // Strict test on squared values: with radius 5 and an offset of (3,4), the squared
            // distance is 25, which is not under 25, so the point counts as outside.
            bool isInRadius = ((targetPos - comparePos).sqrMagnitude < data.currentRadius * data.currentRadius);

            return ((check == RadiusTest.InRadius && isInRadius) || (check == RadiusTest.OutsideRadius && !isInRadius));
        } catch(Exception ex)
        {
            MagicDebug.DebugLogError("Error in CheckRadius LocationRadiusConditionData! " , target);
            MagicDebug.DebugLogException(ex);
            return false;
        }
    }

    public override bool Choose(ConditionTempData data)
    {
        return true;
    }
}
