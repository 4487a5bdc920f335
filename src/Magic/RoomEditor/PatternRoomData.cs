/*
 * Serializable containers for named tile patterns in a room, each with its base cell and size,
 * plus a list wrapper that RoomData uses for its per-block arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.RoomEditor
{
    // The tile patterns found in a room
    [Serializable]
    public class PatternRoomData
    {
        [Serializable]
        public class PatternInstance
        {
            public string name;
            public Vector2Int basePosition;
            public Vector2Int size;
        }

        [Serializable]
        public class PatternInstanceList
        {
            public List<PatternInstance> list = new List<PatternInstance>();
        }

        public List<PatternInstance> allPatternsFlat = new List<PatternInstance>();
    }
}
