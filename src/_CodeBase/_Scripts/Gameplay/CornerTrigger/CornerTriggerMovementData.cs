/*
 * Holds per-corner-type tuning read by the curve handler: the axis curves over movingTime, the
 * mover used, the input lockout, the animation index, the exit push and the exit re-enable delay.
 */
using MagicGameplay;
using UnityEngine;
using UnityEngine.Serialization;


public class CornerTriggerMovementData : GameData
{

    public enum MovementType
    {
        TeleportTo,
        MoveTowardsTarget,
        InstantMoveTo
    }


    public AnimationCurve movementXCurve;
    public AnimationCurve movementYCurve;

    public float movingTime;

    public float disableInputTime;

    public MovementType moveType = MovementType.InstantMoveTo;

    public int indexAnimation;

    public bool useUpdateInsteadOfFixedUpdate;

    public float forceMov = 1f;
    public bool useCustomAnimation = true;
    public bool useCustomTimeForExit;
    public float customTime = 0.04f;
}
