/*
 * Holds one room's tile grid and converts between world positions and cells, for this room and
 * across its close rooms. Enabling the room caches its transform and position, sizes the tile
 * array to mapSize and registers the room in RoomHandler.roomList; disabling it unregisters the
 * room. Lookups that pass useRealWorldCoordinates read the position cached in Update. A cell
 * outside the room reads as a fresh Ground tile. Doors clear the ground on their cells and notify
 * the objects placed in them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.RoomEditor
{
    // A room of the level: a grid of tiles of mapSize cells, whose lower left corner is the room's position
    public class RoomData : MonoBehaviour
    {
        [Serializable]
        public class DoorDataAndPrefab
        {
            public Vector2Int cell;
            public Vector2Int orientation;
            public int size = 1;
            public GameObject wall;
            public List<GameObject> objectsInDoor = new List<GameObject>();

            public Vector2 GetOrientationVector()
            {
                return orientation;
            }
        }

        public Vector2Int mapSize;
        public float tileSize = 1f;
        /// <summary>
        /// Indexed by x + y * mapSize.x; with mapSize (4, 3) the array holds 12 tiles and cell (2,
        /// 1) is index 6.
        /// </summary>
        public TileData[] groundTileMap = new TileData[0];
        public Renderer gridNanoRenderer;

        // Rooms touching this one, and rooms linked to it by a door
        public List<RoomData> closeRooms = new List<RoomData>();
        public List<RoomData> neighbors = new List<RoomData>();

        public int runtimeIndexInGraph;
        public int runtimeLayoutIndex;

        // The tile patterns of the room, and for each 10x10 block of cells the patterns near it
        public PatternRoomData patternData = new PatternRoomData();
        public PatternRoomData.PatternInstanceList[] nearPatternPerCell = new PatternRoomData.PatternInstanceList[0];

        // Kept for the grid threads, which may not read the transform
        public Transform CachedTrans { get; private set; }
        public Vector2 CachedPos { get; private set; }

        private void OnEnable()
        {
            // Both caches are filled here, so real-world lookups work before the first Update.
            CachedTrans = transform;
            CachedPos = transform.position;
            FitTilesToMapSize();
            // The Contains check keeps a single entry per room when the room is enabled again.
            if (!RoomHandler.roomList.Contains(this))
            {
                RoomHandler.roomList.Add(this);
            }
        }

        private void Update()
        {
            // Refreshed every frame, so real-world lookups see the position as of this room's last
            // Update.
            CachedPos = transform.position;
        }

        // One tile per cell, row after row from the bottom
        private void FitTilesToMapSize()
        {
            // Resize keeps the existing tiles up to the new length. New slots start null and are
            // filled below, so every slot ends up holding a tile.
            Array.Resize(ref groundTileMap, mapSize.x * mapSize.y);
            for (int i = 0; i < groundTileMap.Length; i++)
            {
                if (groundTileMap[i] == null)
                {
                    groundTileMap[i] = new TileData();
                }
            }
        }

        private void OnDisable()
        {
            RoomHandler.roomList.Remove(this);
        }

        private Vector2 Origin(bool useRealWorldCoordinates)
        {
            return useRealWorldCoordinates ? CachedPos : (Vector2)transform.position;
        }

        public bool Contains(Vector2 position)
        {
            Vector2Int cell = CellAt(position, false);
            return IsInside(cell.x, cell.y);
        }

        public bool IsInside(int x, int y)
        {
            return x >= 0 && y >= 0 && x < mapSize.x && y < mapSize.y;
        }

        private Vector2Int CellAt(Vector2 position, bool useRealWorldCoordinates)
        {
            // Floor rounds toward negative infinity. With origin (10, 5), tileSize 2 and position
            // (13.9, 4.9), delta is (1.95, -0.05) and the cell is (1, -1), which IsInside rejects.
            Vector2 delta = (position - Origin(useRealWorldCoordinates)) / tileSize;
            return new Vector2Int(Mathf.FloorToInt(delta.x), Mathf.FloorToInt(delta.y));
        }

        public Vector2Int WorldToCell(Vector2 position)
        {
            return CellAt(position, false);
        }

        public Vector2 CellToWorld(int x, int y, float xRatio, float yRatio, bool useRealWorldCoordinates = false)
        {
            // With origin (10, 5), tileSize 2, cell (1, 2) and ratios (0.5, 0.5): (10, 5) + (1.5,
            // 2.5) * 2 = (13, 10).
            return Origin(useRealWorldCoordinates) + new Vector2(x + xRatio, y + yRatio) * tileSize;
        }

        public Vector2 CellToWorld(int x, int y, TextAnchor anchor = TextAnchor.MiddleCenter, bool useRealWorldCoordinates = false)
        {
            // TextAnchor runs from UpperLeft 0 to LowerRight 8 in rows of three. The remainder
            // picks the x ratio (0, 0.5 or 1), and the quotient picks the row from the top, giving
            // a y ratio of 1, 0.5 or 0. MiddleCenter 4 gives (0.5, 0.5).
            int column = (int)anchor % 3;
            int row = (int)anchor / 3;
            return CellToWorld(x, y, column * 0.5f, 1f - row * 0.5f, useRealWorldCoordinates);
        }

        public Vector2 CellToWorld(Vector2Int cell, TextAnchor anchor = TextAnchor.MiddleCenter, bool useRealWorldCoordinates = false)
        {
            return CellToWorld(cell.x, cell.y, anchor, useRealWorldCoordinates);
        }

        public TileData GetGroundTileAtCoords(int x, int y)
        {
            // Outside its bounds a room is solid ground, as its walkers and path finders expect
            if (!IsInside(x, y))
            {
                // A new tile is made on each call, so changes made to it are not kept.
                return new TileData { type = TileType.Ground };
            }
            // Refits the array when mapSize has changed since the last fit, so the index below
            // stays in range.
            if (groundTileMap.Length != mapSize.x * mapSize.y)
            {
                FitTilesToMapSize();
            }
            return groundTileMap[x + y * mapSize.x];
        }

        public TileData GetGroundTileAtCoords(Vector2Int cell)
        {
            return GetGroundTileAtCoords(cell.x, cell.y);
        }

        public TileData GetGroundTileAtCoords(int x, int y, out bool outOfRoom)
        {
            outOfRoom = !IsInside(x, y);
            return GetGroundTileAtCoords(x, y);
        }

        // A cell given in this room's coordinates, looked up in this room or in the close room that holds it
        public TileData GetGroundTileAtCoords(int x, int y, out RoomData room, out int roomX, out int roomY, bool useRealWorldCoordinates)
        {
            if (IsInside(x, y))
            {
                room = this;
                roomX = x;
                roomY = y;
                return GetGroundTileAtCoords(x, y);
            }
            // Cells outside this room are checked against the close rooms; the result is null when
            // none of them holds the cell.
            if (HasCloseRoomInThisCoord(x, y, out room, out roomX, out roomY, useRealWorldCoordinates))
            {
                return room.GetGroundTileAtCoords(roomX, roomY);
            }
            return null;
        }

        public bool HasCloseRoomInThisCoord(int x, int y, out RoomData room, out int roomX, out int roomY, bool useRealWorldCoordinates)
        {
            // Maps the cell's world center into each close room, so rooms with a different tile
            // size or offset still resolve. The first close room in list order that contains the
            // point wins. For example, cell (-1, 2) maps to origin + (-0.5, 2.5) * tileSize.
            Vector2 position = CellToWorld(x, y, 0.5f, 0.5f, useRealWorldCoordinates);
            for (int i = 0; i < closeRooms.Count; i++)
            {
                RoomData close = closeRooms[i];
                if (close == null)
                {
                    continue;
                }
                Vector2Int cell = close.CellAt(position, useRealWorldCoordinates);
                if (close.IsInside(cell.x, cell.y))
                {
                    room = close;
                    roomX = cell.x;
                    roomY = cell.y;
                    return true;
                }
            }
            // On failure the outputs read null and -1.
            room = null;
            roomX = -1;
            roomY = -1;
            return false;
        }

        public static Vector2Int TranslateCoordFromOneRoomToAnother(int x, int y, RoomData from, RoomData to)
        {
            // Goes through the cell's world center, using the cached positions of both rooms; the
            // result is in to's coordinates and may lie outside that room.
            return to.CellAt(from.CellToWorld(x, y, 0.5f, 0.5f, true), true);
        }

        public bool IsAnyGround(TileData tile)
        {
            // True when any of the three ground flags is set, even if the cell also holds other
            // flags; null gives false.
            return tile != null && (tile.type & (TileType.Ground | TileType.OneWay | TileType.TemporaryGround)) != 0;
        }

        public bool IsGroundOrTemporaryGround(TileData tile)
        {
            return tile != null && (tile.type & (TileType.Ground | TileType.TemporaryGround)) != 0;
        }

        public float GetSpaceAtCoords(int x, int y)
        {
            TileData tile = GetGroundTileAtCoords(x, y);
            // Cells outside the room come back as fresh Ground tiles with space 0.
            return tile != null ? tile.space : 0f;
        }

        // Opens a walled door: its wall goes and its cells are no more ground
        public void DisableDoorWall(DoorDataAndPrefab door)
        {
            if (door == null)
            {
                return;
            }
            if (door.wall)
            {
                door.wall.SetActive(false);
            }
            // A door facing sideways (orientation.x not 0) spans upward, and any other door spans
            // rightward. Cell (0, 3) with orientation (-1, 0) and size 2 clears (0, 3) and (0, 4).
            Vector2Int along = door.orientation.x != 0 ? Vector2Int.up : Vector2Int.right;
            for (int i = 0; i < door.size; i++)
            {
                TileData tile = GetGroundTileAtCoords(door.cell + along * i);
                if (tile != null)
                {
                    // Only the Ground and Wall bits are cleared, and other flags stay. A cell
                    // outside the room gets a fresh tile, so nothing is kept for it.
                    tile.type &= ~(TileType.Ground | TileType.Wall);
                }
            }
        }

        public void EnableObjectsInDoor(DoorDataAndPrefab door)
        {
            if (door == null)
            {
                return;
            }
            for (int i = 0; i < door.objectsInDoor.Count; i++)
            {
                if (door.objectsInDoor[i])
                {
                    // Inactive children are included, and each IDoorDisable is passed this room.
                    foreach (IDoorDisable disable in door.objectsInDoor[i].GetComponentsInChildren<IDoorDisable>(true))
                    {
                        disable.EnableInDoor(this);
                    }
                }
            }
        }
    }
}
