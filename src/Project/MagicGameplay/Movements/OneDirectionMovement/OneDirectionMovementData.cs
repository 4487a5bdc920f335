/*
 * Per-flag settings for one-direction movement. The default maxDuration of -1 turns the curve off,
 * and the default flat curve keeps speed at 1.
 */
using UnityEngine;
using Sirenix.Serialization;

public class OneDirectionMovementData : GameData
{
    public enum EndDurationMovement
    {
        None = 0,
        KeepLastSpeed = 1,
        Loop = 2,
        ReverseLoop = 3,
    }
    public EndDurationMovement endDurationMovement;
    public float maxDuration = -1;
    public AnimationCurve curveMove = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public bool CalculateOrientation = false;
    public bool onlyLeftOrRight = false;
}
