using UnityEngine;
using Magic.RoomEditor;

/// <summary>
/// Which tile type should be set to the specified positions
/// </summary>
public class SetTileOnEnableData : GameData
{
    /// <summary>
    /// Cell offsets relative to the controller's cell.
    /// </summary>
    public Vector2Int[] allPositionsToSet;
    public TileType tileType = TileType.Plateformer;
    /// <summary>
    /// On disable, only the Plateformer bits are removed, whatever tileType was set.
    /// </summary>
    public bool setToNoneOnDisable = true;
}
