/*
 * Keeps short-lived occupation markers on room cells. Each marker comes from a pool and is
 * registered with AttractorAndRepulsiveManager for as long as it lives. Register fills a pooled
 * entry and starts its timer. Update ages every entry by frame time; once an entry's time reaches
 * its duration, it unregisters the entry, returns it to the pool and drops it from the list.
 * Remove, Unregister and Clear end entries early with the same three steps.
 */
using Magic.NanoSystem;
using Magic.RoomEditor;
using System.Collections.Generic;
using UnityEngine;

using static Magic.NanoSystem.AttractorAndRepulsiveManager;
using static Magic.NanoSystem.GridManager;

public class TemporaryGridOccupationManager : SingletonMagic<TemporaryGridOccupationManager>
{
    ClassPool<TemporaryGridOccupationData> pool = new ClassPool<TemporaryGridOccupationData>(20);
    List<TemporaryGridOccupationData> allTempData = new List<TemporaryGridOccupationData>(); 

    public void Update()
    {
        for (int i = 0; i < allTempData.Count; i++)
        {
            // Checked before time is added, so an entry with duration 0 is dropped on the first
            // Update after Register.
            if (allTempData[i].currentTime >= allTempData[i].totalDuration)
            {
                Remove(i);
                // RemoveAt shifts the later entries down, so stepping back revisits the same
                // index.
                i--;
                continue;
            }

            allTempData[i].currentTime += Time.deltaTime;
        }
    }

    public TemporaryGridOccupationData Register(Vector2 worldPosition, RoomData r, Vector2 size, float duration, GridOccupationBehavior.Type type)
    {
        // With no room, nothing is registered and the caller gets null.
        if (!r)
        {
            return null;
        }

        TemporaryGridOccupationData newData = pool.GetNextAvailable();

        newData.position = worldPosition;
        newData.cellIndex = r.WorldToCell(worldPosition);
        newData.size = size;
        // A negative duration picks GridManager's default; a duration of 0 or more is used as
        // given.
        newData.totalDuration = duration < 0 ? GridManager.singleton.defaultTemporaryOccupationTime : duration;
        newData.currentTime = 0;
        newData.occupationType = type;
        newData.room = r;

        allTempData.Add(newData);

        AttractorAndRepulsiveManager.Register(newData, r, true);

        return newData;
    }

    public void Remove(int index)
    {
        AttractorAndRepulsiveManager.UnRegister(allTempData[index]);
        pool.PutBackAvailable(allTempData[index]);
        allTempData.RemoveAt(index);
    }

    /// <summary>
    /// Removes by reference, searching the list, for callers that hold the entry rather than its
    /// index.
    /// </summary>
    public void Unregister(TemporaryGridOccupationData data)
    {
        AttractorAndRepulsiveManager.UnRegister(data);
        pool.PutBackAvailable(data);
        allTempData.Remove(data);
    }

    public void Clear()
    {
        // i-- and i++ cancel out, so i stays at 0 and the loop keeps removing the first entry
        // until the list is empty.
        for (int i = 0; i < allTempData.Count; i--, i++)
        {
            Remove(i);
        }
    }

    public class TemporaryGridOccupationData
    {
        public Vector2 position;
        public Vector2Int cellIndex;
        public Vector2 size;
        public GridOccupationBehavior.Type occupationType;
        public RoomData room;

        public float currentTime;
        /// <summary>
        /// Register always overwrites this value.
        /// </summary>
        public float totalDuration = 5;
    }
}
