/*
 * Settings for FollowTargetMovementBehaviour, chosen by flags: how a target is selected and
 * locked, when homing starts, how fast the body turns, and how much Perlin noise wobbles its
 * heading. Every curve is sampled at elapsed time divided by maxDuration, so its x axis runs from
 * 0 to 1 over maxDuration seconds; all three curves default to a flat 1.
 */
using System;
using Magic;
using UnityEngine;

public class FollowTargetMovementData : GameData
{
    public FollowTargetMovementData.TargetSelectionType targetSelection;

    /// <summary>
    /// The first type holding a valid candidate wins, and later types are not searched.
    /// </summary>
    [RegisterControllerCategory]
    [Tooltip("Target type by priority")]
    public string[] targetType;

    public FollowTargetMovementData.TargetLockType targetLockType;

    public string specialObjectName;

    public FollowTargetMovementData.ControllerMovementType controllerMovementType;

    public bool checkIfControllerIsDead;

    public float maxDuration = 2f;

    public float homingActivationTime;

    public float maxDistDetection = 20f;

    public bool changeAngleWithoutTarget;

    public bool moveWithNoTarget = true;

    public float passiveDurationAtStart;

    public AnimationCurve speedOverTime = new AnimationCurve(new Keyframe[]
    {
        new Keyframe(0f, 1f),
        new Keyframe(1f, 1f)
    });

    /// <summary>
    /// Smallest turn requested per steering step, in degrees.
    /// </summary>
    public float minAngle = 10f;

    public float slerpMagnitude = 1f;

    public AnimationCurve slerpMagnitudeRatioOverTime = new AnimationCurve(new Keyframe[]
    {
        new Keyframe(0f, 1f),
        new Keyframe(1f, 1f)
    });

    /// <summary>
    /// Remaining angle, in degrees, at or above which no noise is added; it is also the turn used
    /// when wandering without a target.
    /// </summary>
    public float angleBeginRandom = 125f;

    public float randomAngleRange = 15f;

    public float randomFrequencyRatio = 1f;

    public AnimationCurve ramdomRatioOverTime = new AnimationCurve(new Keyframe[]
    {
        new Keyframe(0f, 1f),
        new Keyframe(1f, 1f)
    });

    public enum TargetSelectionType
    {
        Auto,
        Manual,
        Player,
        SpecialObject
    }

    public enum TargetLockType
    {
        Object,
        Position,
        ControllerMovement
    }

    public enum ControllerMovementType
    {
        Center,
        Bottom,
        Top
    }
}
