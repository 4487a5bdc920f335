/*
 * Flight data holding the vertical speed, which FlyRoamingHandler uses when no override is set.
 */
using UnityEngine;

public class FlyMovementData : GameData
{
    public float speedY = 5;
}
