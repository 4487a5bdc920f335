using System;
using System.Collections.Generic;
using Magic.RoomEditor;
using UnityEngine;

namespace DefaultNamespace.General
{
    // The level being played: its seed, the layout that the generation chose for its spawners, and its rooms
    public class LevelManager : SingletonMagic<LevelManager>
    {
        // Which spawners of a generated level spawn, which never do, and which stand behind a secret door
        [Serializable]
        public class LevelLayout
        {
            public List<int> spawnerIds = new List<int>();
            public List<int> doNotSpawnIds = new List<int>();
            public List<int> secretDoorIds = new List<int>();
        }

        // The pooled objects of each room, given back to the pool when the room is unloaded
        public static Dictionary<RoomData, List<GameObject>> releasePerRoom = new Dictionary<RoomData, List<GameObject>>();
        public static Action<GameObject> toDoOnReleasePooledFromUnloadedRoom;

        public float closeDistance = 20f;
        public int currentLevelSeed;

        // Null for a level built by hand
        [NonSerialized] public LevelLayout currentLayout;

        public Action onChangeLevel;
        public Action<RoomData> onRoomLoaded;

        public bool IsInLevelTransition { get; set; }
        public RoomData CurrentPlayerRoom { get; set; }

        public int GetCurrentLevelSeed()
        {
            return currentLevelSeed;
        }

        public bool LevelLayoutExists()
        {
            return currentLayout != null;
        }

        // Without a layout, every spawner of the level is kept
        public bool IsIdInSpawnersList(int id)
        {
            return currentLayout == null || currentLayout.spawnerIds.Contains(id);
        }

        public bool IsIdInDoNotSpawnList(int id)
        {
            return currentLayout != null && currentLayout.doNotSpawnIds.Contains(id);
        }

        public bool IsIdInSecretDoorList(int id)
        {
            return currentLayout != null && currentLayout.secretDoorIds.Contains(id);
        }
    }
}
