using System;
using UnityEngine;

namespace Magic.RoomEditor
{
    // What the room editor knows of a room it generates
    [Serializable]
    public class EditorRoomData
    {
    }

    // Fills a room with content when the room editor generates it
    public abstract class RoomGenerator : ScriptableObject
    {
        /// <summary>
        /// It receives the room and what the editor knows of it, and each generator fills the room
        /// in its own way.
        /// </summary>
        public abstract void Generate(RoomData data, EditorRoomData roomData);
    }
}
