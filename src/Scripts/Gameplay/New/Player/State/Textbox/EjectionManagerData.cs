/*
 * Tunable ejection settings chosen per flag set: whether a character can be knocked back, how its
 * force and direction are scaled, how each bounce off a surface shrinks force and duration, and
 * how ground contact and animation are handled.
 */
using UnityEngine;
using Magic;
using Magic.Core;
using Sirenix.OdinInspector;
using CYVATRA;
using Magic.Helpers;
using I2.Loc;

public class EjectionManagerData : GameData
{
    [FoldoutGroup("General")]
    public bool useBoolForTransition = false;

    [FoldoutGroup("General")]
    public bool stopWhenTouchGround = false;
    /// <summary>
    /// Delay before velocity is zeroed on the first collision; zero or less zeroes it at once.
    /// </summary>
    [FoldoutGroup("General")]

    public float stopWhenTouchGroundDelay = 0;

    [FoldoutGroup("Ratio")]
    public float ratioBaseForce = 1f;

    [FoldoutGroup("Ratio")]
    public float ratioHorizontalDir = 1f;

    [FoldoutGroup("Ratio")]
    public float ratioVerticalDir = 1f;

    [FoldoutGroup("Ratio")]
    public float ratioForceAfterHitWall = 0.75f;

    [FoldoutGroup("Ratio")]
    public float ratioDurationAfterHitWall = 0.75f;

    [FoldoutGroup("Ratio")]
    public float maxHitDurationRatioCanBounce = 0.75f;

    [FoldoutGroup("Ratio")]
    public float hitWallCD = 0.1f;

    [FoldoutGroup("Ejection")]
    public string animToPlayOnEjection = "Ejected";
    public string animToPlayOnEjectionLayer1 = "";

    [FoldoutGroup("Ejection")]
    public bool canBeEjected = true;
}
