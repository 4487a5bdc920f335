/*
 * Per-flag settings for orbit movement: which point of the followed controller is the center, the
 * radius, the turning direction, the per-step angle and a facing offset. The private helpers
 * recompute the degree step and the revolution time from each other. Of the two step fields, the
 * behavior reads only radToRotateOnFixedUpdate.
 */
using Sirenix.Serialization;
using UnityEngine;

public class OrbitControllerMovementData : GameData
{
    public enum RotateAroundDirection
    {
        Clockwize = 0,
        Anticlockwize = 1,
        NotMoving = 2,
    }
    
    public enum RotateAroundPart
    {
        ControllerPosition = 0,
        Center = 1,
    }
    public RotateAroundPart center;
    public float distanceToPlayer = 1;
    public RotateAroundDirection direction;
    public float angleToRotateOnFixedUpdate = 30;
    /// <summary>
    /// Radians added to the orbit angle on each physics step.
    /// </summary>
    public float radToRotateOnFixedUpdate = 0.24f;
    float timeToDoFullRevolution;
    public float offsetAngle = 0;

    void updateRad()
    {
        angleToRotateOnFixedUpdate = radToRotateOnFixedUpdate * 360 / Mathf.PI;
        timeToDoFullRevolution = 360 / radToRotateOnFixedUpdate * Time.fixedUnscaledDeltaTime;
    }

    void updateAngle()
    {
        radToRotateOnFixedUpdate = angleToRotateOnFixedUpdate * Mathf.PI / 360;
        timeToDoFullRevolution = Mathf.PI / radToRotateOnFixedUpdate * Time.fixedUnscaledDeltaTime;
    }

    public bool rotateProjectile = true;
}
