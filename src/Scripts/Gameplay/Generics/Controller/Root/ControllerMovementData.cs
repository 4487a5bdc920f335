/*
 * Movement tuning data: maximum X and Y speeds, inertia, a range flag and HandleFloat fields named
 * SpeedX and SpeedY.
 */
using UnityEngine;

public class ControllerMovementData : GameData
{
    public float maxSpeedX;
    public float maxSpeedY;
    public float inertia;
    public bool increasingSpeedAlsoIncreasesRange;

    public HandleFloat speedXHandle = new HandleFloat(10, "SpeedX", typeof(ControllerMovementData));
    public HandleFloat speedYHandle = new HandleFloat(10, "SpeedY", typeof(ControllerMovementData));
}
