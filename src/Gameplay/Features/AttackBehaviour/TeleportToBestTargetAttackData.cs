/*
 * Holds the serialized settings for the teleport attack: landing side, bounds and offset use,
 * ground and validity checks, end facing and teleport flag. It declares
 * TeleportToBestTargetAttackBehaviour as its required behavior under unique ID 501.
 */
using System;
using UnityEngine;

public class TeleportToBestTargetAttackData : OneTimeAttackSubBehaviorData, IRefactorizationCallback
{
    public enum ETeleportPosition
    {
        Front,
        Back,
        Up,
        Down,
        Cross,
        NotCross,
    }

    public float timeOffset;
    public ETeleportPosition teleportPosition;
    public bool useBounds = true;
    public Vector2 offset = Vector2.zero;
    public bool faceControllerAfterTP = true;
    public bool checkIfPositionIsValid;
    public bool useOffset;
    public Flag teleportFlag;
    public bool teleportOnlyOnGround;

    public override System.Type neededBehavior => typeof(TeleportToBestTargetAttackBehaviour);

    public override int uniqueID => 501;

    /// <summary>
    /// Moves a non-zero timeOffset into the base timing fields; a zero value leaves the timing
    /// untouched.
    /// </summary>
    public void OnRefactorization()
    {
        if (timeOffset != 0)
        {
            hasSpecificTiming = true;
            beginTime = timeOffset;
        }
    }
}
