/*
 * Edits the ground tiles of the room known to a RoomChangeDetector, by world position or by cell
 * index, and converts positions to cell anchor points. Each method does nothing, or returns a
 * fallback, when no room is known. Tile types are treated as bit flags when removing and are
 * replaced whole when adding.
 */
using System.Collections.Generic;
using Magic.RoomEditor;
using UnityEngine;

/// <summary>
/// Allows you to change the type of a tile
/// </summary>
public class ChangeTileTypeBehavior : MagicBehavior
{
    public RoomChangeDetector roomDetect;

    protected override void LinkAllDependencies()
    {
        if (this.roomDetect == null)
        {
            this.roomDetect = this.controller.GetComponentInChildren<RoomChangeDetector>();
        }
    }

    /// <summary>
    /// Clears the toRemove bits only when out0 comes back false and the tile has at least one of
    /// those bits. Example: a tile with Plateformer plus another bit keeps only the other bit.
    /// </summary>
    public void RemoveTileAtPos(Vector3 worldPos, TileType toRemove = TileType.Plateformer)
    {
        if(this.roomDetect.myRoom != null)
        {
            Vector2Int cellIndex = this.roomDetect.myRoom.WorldToCell((Vector2)worldPos);

            bool out0;
            TileData tile = this.roomDetect.myRoom.GetGroundTileAtCoords(cellIndex.x, cellIndex.y, out out0);

            if(!out0 && (tile.type & toRemove) != 0)
            {
                tile.type &= ~toRemove;
            }
        }
    }
    public void RemoveTileAtIndex(Vector2Int index, TileType toRemove = TileType.Plateformer)
    {
        if (this.roomDetect.myRoom != null)
        {
            bool out0;
            TileData tile = this.roomDetect.myRoom.GetGroundTileAtCoords(index.x, index.y, out out0);

            if (!out0 && (int)(tile.type & toRemove) > 0)
            {
                tile.type &= ~toRemove;
            }
        }
    }

    public void AddTileAtPos(TileType type, Vector3 worldPos, bool force = false)
    {
        if (this.roomDetect.myRoom != null)
        {
            Vector2Int cellIndex = this.roomDetect.myRoom.WorldToCell((Vector2)worldPos);

            bool out0;
            TileData tile = this.roomDetect.myRoom.GetGroundTileAtCoords(cellIndex.x, cellIndex.y, out out0);

            // Without force, only tiles whose type is None change; with force, the type is written
            // even when out0 is true.
            if (force || (!out0 && tile.type == TileType.None))
            {
                tile.type = type;
            }
        }
    }
    public void AddTileAtIndex(TileType type, Vector2Int index, bool force = false)
    {
        if (this.roomDetect.myRoom != null)
        {
            bool out0;
            TileData tile = this.roomDetect.myRoom.GetGroundTileAtCoords(index.x, index.y, out out0);

            if (force || (!out0 && tile.type == TileType.None))
            {
                tile.type = type;
            }
        }
    }

    /// <summary>
    /// This overload writes every position without a None check and without an out flag.
    /// </summary>
    public void AddTileAtPos(TileType type, List<Vector3>worldPos)
    {
        if (this.roomDetect.myRoom != null)
        {
            foreach(Vector3 pos in worldPos)
            {
                Vector2Int cellIndex = this.roomDetect.myRoom.WorldToCell((Vector2)pos);

                TileData tile = this.roomDetect.myRoom.GetGroundTileAtCoords(cellIndex.x, cellIndex.y);

                tile.type = type;
            }
        }
    }

    /// <summary>
    /// Returns the anchor point of the cell that holds worldPos, or worldPos itself when no room is
    /// known.
    /// </summary>
    public Vector2 GetMyCellPos(Vector3 worldPos, TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        if (this.roomDetect.myRoom != null)
        {
            var cellIndex = this.roomDetect.myRoom.WorldToCell((Vector2)worldPos);
            return this.roomDetect.myRoom.CellToWorld(cellIndex.x, cellIndex.y, anchor, false);
        }

        return worldPos;
    }
    /// <summary>
    /// Looks up the room from this transform's position, passing the detector's room along, and
    /// returns zero when no room is found.
    /// </summary>
    public Vector2 GetMyCellPos(Vector2Int cellIndex, TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        var myRoom = Magic.RoomEditor.RoomHandler.GetRoomFromPosition(this.transform.position, this.roomDetect.myRoom);
        if (myRoom != null)
        {
            return myRoom.CellToWorld(cellIndex.x, cellIndex.y, anchor, false);
        }

        return Vector2Int.zero;
    }
}
