/*
 * Holds the tuning for a curve-driven projectile: how its target is chosen, the curve and its
 * height scale, speed, the random target offset range and the fall speeds.
 */
using UnityEngine;

public class ProjectileBehaviourByCurveData : GameData
{
    public TargetType targetType = new TargetType();
    public bool addOffsetOnTarget = false;
    public float fixDistance = 5;
    public AnimationCurve curveMove = new AnimationCurve();
    public float curveMultiplicator = 5;
    public float speed = 5;
    public Vector2 offSet = new Vector2(0, 0);

    public float fallingXSpeed = 1f;
    public float fallingYSpeed = 1f;
    public enum TargetType { Player, FixDistance, NormalMovement }
}
