/*
 * Tuning data for flying roaming: the pattern type, wait times, speed overrides, optional fixed
 * flying height, and the settings for moving between target points.
 */
using MagicLib;
using UnityEngine;

public class FlyRoamingData : GameData
{
    public enum RoamingType
    {
        Small,
        Medium,
        Large,
        NoMove,
        WallToWall,
        Targets,
        VerySmall,
    }
    /// <summary>
    /// Patrol distance from spawn for a roaming type. Each range has equal bounds, so Small, Medium
    /// and Large give exactly 5, 10 and 15, and VerySmall gives 1. WallToWall and Targets fall to
    /// the default branch and give 5.
    /// </summary>
    public static float GetDistance(RoamingType roamingType)
    {

        switch (roamingType)
        {
            case RoamingType.VerySmall:
                return 1;
            default:
            case RoamingType.Small:
                return Random.Range(5f, 5f);
            case RoamingType.Medium:
                return Random.Range(10f, 10f);
            case RoamingType.Large:
                return Random.Range(15f, 15f);
            case RoamingType.NoMove:
                return 0;
        }
    }

    public RoamingType roamingType = RoamingType.Small;
    /// <summary>
    /// Minimum and maximum seconds of pause, drawn at random after each turn or target change.
    /// </summary>
    public Vector2 minMaxTimeWaitBetweenMoves = new Vector2(0.5f, 3);

    /// <summary>
    /// Negative values leave NormalMovement on the mover's configured speeds.
    /// </summary>
    public float overrideMoveSpeedX = -1;
    public float overrideMoveSpeedY = -1;

    public bool checkWalls = true;

    [Tooltip("Allow the owner to go at a specific high during roaming behaviour")]
    public bool forceFixedHighDuringRoaming = false;
    /// <summary>
    /// Range from which the height tested below the flyer is drawn on each check.
    /// </summary>
    public Vector2 flyHighDuringRoaming = new Vector2(2, 2);
    public float speedYOverrideToGoFixedHigh = 5;

    public string[] targetCategories;
    /// <summary>
    /// Both curves are evaluated with the fraction of the way travelled from the last target change
    /// toward the current target.
    /// </summary>
    public AnimationCurve targetToTargetSpeedCurve;
    public AnimationCurve perpandicularFromDirectionToTargetMove;
}
