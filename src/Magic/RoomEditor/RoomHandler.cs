/*
 * Keeps the registry of enabled rooms, which RoomData fills and empties, and finds the room that
 * holds a world position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.RoomEditor
{
    // The rooms of the loaded level
    public static class RoomHandler
    {
        public static List<RoomData> roomList = new List<RoomData>();

        /// <summary>
        /// Tries current first, then its close rooms, then every registered room in list order. The
        /// first room whose grid contains the point wins; if none does, the result is null.
        /// </summary>
        public static RoomData GetRoomFromPosition(Vector2 position, RoomData current = null)
        {
            if (current && current.Contains(position))
            {
                return current;
            }
            if (current)
            {
                for (int i = 0; i < current.closeRooms.Count; i++)
                {
                    if (current.closeRooms[i] && current.closeRooms[i].Contains(position))
                    {
                        return current.closeRooms[i];
                    }
                }
            }
            for (int i = 0; i < roomList.Count; i++)
            {
                if (roomList[i] && roomList[i].Contains(position))
                {
                    return roomList[i];
                }
            }
            return null;
        }
    }
}
