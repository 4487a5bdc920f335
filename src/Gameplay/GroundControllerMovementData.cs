/*
 * Tuning for ground movement: which surface the controller walks on, alignment speeds, inertia in
 * the air and on the ground, horizontal acceleration over time, and a fall duration with its
 * animation name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/Gameplay/GroundControllerMovementData", order = 1000)]
public class GroundControllerMovementData : GameData
{
    public enum WalkOn
    {
        Ground,
        Roof,
        WallLeft,
        WallRight
    }

    public float alignToGroundSpeed;
    public float alignToIdentityRatio;

    public WalkOn walkOn;
    public bool useYMove;
    /// <summary>
    /// Values saved under the old field name airInertiaX still load into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("airInertiaX")]
    public float airInertiaXIn = 0.5f;
    public float airInertiaXOut = 0.5f;
    public float groundInertia;

    public float timeToFullSpeedX;
    public AnimationCurve moveDependingOnTime;

    public float fallDuration = 0.5f;
    public string nameAnim = "Platform Cross Down";
}
