/*
 * Inspector-edited settings read by Bumper: how the push direction is chosen, how strong the push
 * is over its course, and whether it ends by time, by distance or by both.
 */
using Magic;
using Sirenix.OdinInspector;
using UnityEngine;

public class BumperData : GameData
{
    [BoxGroup("Direction")]
    public bool useCenterToPlayerDirection = false;
    [BoxGroup("Direction")]
    [HideIf("useCenterToPlayerDirection")]
    public Vector2 direction = Vector2.right;
    [BoxGroup("Direction")]
    public bool flipXdirectionDependingOnUserDirection = true;
    [BoxGroup("Action")]
    public bool forceDoubleJumpAvailableAfter = false;
    [BoxGroup("Action")]
    public float force = 10;
    [BoxGroup("Action")]
    public AnimationCurve forceCurve;
    [BoxGroup("Action")]
    public float overrideMoveSpeedXFromInputsDuringBump = -1;
    [BoxGroup("LimitConfiguration")]
    public CurveType curveType = CurveType.Time;
    [BoxGroup("LimitConfiguration")]
    [ShowIf("curveType", CurveType.Time)]
    [Space]
    public float maxDuration = 2;
    [BoxGroup("LimitConfiguration")]
    [ShowIf("curveType", CurveType.Distance)]
    public float maxDistance = 5;
    [BoxGroup("LimitConfiguration")]
    public float durationRoofBeforeStop = 0.1f;
    [BoxGroup("Visual")]
    public GameAction[] toLaunchOnTake;
    public enum CurveType { Time, Distance, DistanceAndTime }
}
