/*
 * Tunable values per flag: the offset for each wall-closed side, the search distance to the first
 * checked cell, and the easing speed.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

public class CameraDependingOnRoomShapeData : GameData
{
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the earlier field name.
    /// </summary>
    [FormerlySerializedAs("horizontalRoomOffset")] public Vector3 noDoorDownOffset = new Vector3(0 ,3.5f,0);
    public Vector3 noDoorLeftOffset = new Vector3(3.5f ,0,0);
    public Vector3 noDoorRightOffset = new Vector3(-3.5f,0,0);
    public Vector3 noDoorUpOffset = new Vector3(0 ,-3.5f,0);
    public float maxDistanceToFirstWallToApplyOffset = 10;
    public float changeCamSpeed = 2;
}
