using UnityEngine;

namespace Magic.RoomEditor
{
    // Tile of the room editor that places a gameplay element
    public class MagicTileGpe : ScriptableObject
    {
    }
}
