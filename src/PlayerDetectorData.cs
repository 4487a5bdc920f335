/*
 * Per-flag tuning for PlayerDetectorBehavior: scan timing, aggro and loose ranges and cone
 * half-angles, zone rectangles, the detection mode and the rules for losing targets.
 */
using UnityEngine;

public class PlayerDetectorData : GameData
{
	public float checkEvery = 0.5f;
	public float aggroDistance = 10f;

    /// <summary>
    /// aggroAngle and looseAngle are half-widths in degrees around the facing direction, so 45
    /// gives a 90-degree cone.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("angle")]
    public float aggroAngle = 45f;
    public float looseAngle = 45f;

    public float looseDistance = 10f;
    public float aggroDistanceIfBadAngle = 0f;
    public bool rayCastIfBadAngle = false;

    public bool noRaycastWhenCheckingIfLoose = false;

    public Vector2 aggroZoneSize;
    public Vector2 aggroZoneOffset;
    public Vector2 LooseZoneSize;
    public Vector2 looseZoneOffset;
    public bool zoneFollowFlip;

    public DetectionType detectionType;
    public enum DetectionType
    {
        AngleAndRaycast,
        OnlyAngle,
        Zone,
        Omniscient,
    }

    public bool removeDeadPlayer;

    public bool canSeeThroughNano;

    public bool CancelAttackLoopWhenPlayerDetectionEnd;

    public bool continueAttackWhenLoosingAttackTarget;

    public bool mustTransiTo;

    /// <summary>
    /// A value of zero or less disables automatic clearing of targets.
    /// </summary>
    public float autoLooseTargetEvery;
}
