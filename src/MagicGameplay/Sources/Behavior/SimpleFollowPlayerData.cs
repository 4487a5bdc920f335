/*
 * Tuning values for a follower: target offset, x dead zone, spacing per follower, and how facing
 * is handled.
 */
using UnityEngine;

public class SimpleFollowPlayerData : GameData
{
    public Vector2 offset;
    public float zoneXNoMove;

    public float offsetPerFollower = 1.5f;

    public bool initOnEnable = true;
    public float uturnOffsetChangeSpeed = 2;
    public bool checkUturn = true;
}
