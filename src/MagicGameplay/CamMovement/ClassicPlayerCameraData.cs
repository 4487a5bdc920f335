/*
 * Holds tunable values for a player camera as a GameData subclass, defaulting to a z depth of -15
 * and a maximum offset from gameplay of 30 by 30.
 */
using UnityEngine;

using Magic;
using Magic.Debuging;


public class ClassicPlayerCameraData : GameData
{
    public float zValue = -15f;
    public bool canTeleportOffCamPlayers;
    public bool applyPlaygroundCameraMoveToScriptHolderDuringCine;
    public bool allowCameraFrameDuringCine;
    public Vector3 rotationOffset;
    public Vector2 maxOffsetFromGameplay = new Vector2(30, 30);
}
