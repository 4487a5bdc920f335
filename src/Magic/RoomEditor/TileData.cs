using System;

namespace Magic.RoomEditor
{
    // One cell of a room's grid
    [Serializable]
    public class TileData
    {
        public TileType type;
        // Sound space of the cell (0: none)
        public float space;
    }
}
