/*
 * Holds tuning for an ejection: freeze, direction, force, duration, curve and priority.
 */
using UnityEngine;

public class EjectionData : GameData
{
    public float ejectionFreeze;
    public Vector2 ejectionDirection = Vector2.up;
    public float ejectionForce = 60;
    public float ejectionTime = 1;
    public AnimationCurve ejectionCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public int ejectionPriority = 1;
}
