/*
 * Per-flag settings for grid occupation: occupation type, size override, size and position
 * offsets, and re-registration interval. A checkEvery of zero or below turns periodic checks off.
 */
using MagicLib;
using UnityEngine;

public class GridOccupationData : GameData
{
    public GridOccupationBehavior.Type type;
    public Vector2Int overrideSize = Vector2Int.zero;
    public Vector2Int sizeOffset = Vector2Int.zero;
    public Vector2Int basePositionOffset = Vector2Int.zero;
    public float checkEvery = -1;
}
