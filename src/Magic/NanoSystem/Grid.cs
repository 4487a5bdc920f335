/*
 * A fixed-size 2D grid stored as one flat row-major array, where cell (x, y) lives at index x + y
 * * SizeX. Coordinate reads outside the grid return default(T) and coordinate writes outside it
 * are ignored. Init and CopyTo keep the existing array only when its length already matches.
 */
using Magic.RoomEditor;
using System;
using UnityEngine;
namespace Magic.NanoSystem
{
    public class Grid<T>
    {
        public T[] distanceToInterest;
        public int SizeX { get; private set; }
        public int SizeY { get; private set; }
        /// <summary>
        /// Example: in a 4x3 grid, (1, 2) maps to index 9, while (4, 0) is out of range and returns
        /// default rather than wrapping into row 1.
        /// </summary>
        public T Get(int x, int y)
        {
            if (x >= 0 && y >= 0 && x < SizeX && y < SizeY)
            {
                return distanceToInterest[x + y * SizeX];
            }
            return default(T);
        }
        public void Set(int x, int y, T val)
        {
            if (x >= 0 && y >= 0 && x < SizeX && y < SizeY)
            {
                distanceToInterest[x + y * SizeX] = val;
            }

        }

        /// <summary>
        /// Unlike Get and Set, this does no bounds check.
        /// </summary>
        public int GetIndex(int x, int y)
        {
            return x + y * SizeX;
        }

        /// <summary>
        /// This index form is meant for callers that already hold a flat index; indices at or past
        /// the array's end are ignored.
        /// </summary>
        public void Set(int i, T val)
        {
            if (i < distanceToInterest.Length)
            {
                distanceToInterest[i] = val;
            }
        }

        /// <summary>
        /// Takes the offset from the room's CachedPos, divides it by tileSize and truncates each
        /// axis toward zero. Example: 5.5 units right with tileSize 2 gives x = 2. The result is
        /// not checked against SizeX or SizeY.
        /// </summary>
        public Vector2Int WorldToCell(Vector2 pos, RoomData room)
        {
            Vector2 delta = pos - room.CachedPos;
            delta = delta / room.tileSize;
            return new Vector2Int((int)delta.x, (int)delta.y);
        }
        public void Init(int sizeX, int sizeY, T initVal = default)
        {
            int totalSize = Resize(sizeX, sizeY);
            for (int i = 0; i < totalSize; i++)
            {
                distanceToInterest[i] = initVal;
            }
        }

        /// <summary>
        /// Reallocates whenever the array length differs from sizeX * sizeY, losing the old
        /// contents. When the length already matches, old values remain, which is why Init writes
        /// every cell.
        /// </summary>
        private int Resize(int sizeX, int sizeY)
        {
            SizeX = sizeX;
            SizeY = sizeY;
            int totalSize = sizeX * sizeY;
            if (distanceToInterest == null || distanceToInterest.Length < totalSize || distanceToInterest.Length > totalSize)
            {
                distanceToInterest = new T[totalSize];
            }

            return totalSize;
        }

        public void CopyTo(Grid<T> to)
        {
            to.Resize(SizeX, SizeY);

            for (int i = 0; i < distanceToInterest.Length; i++)
            {
                to.distanceToInterest[i] = distanceToInterest[i];
            }
        }

        public int TotalSize()
        {
            return distanceToInterest.Length;
        }

        public bool IsAll(T desiredValue)
        {
            for (int i = 0; i < distanceToInterest.Length; i++)
            {
                if (!distanceToInterest[i].Equals(desiredValue))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
