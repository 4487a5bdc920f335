/*
 * Registers the controller's footprint with AttractorAndRepulsiveManager, using the grid
 * occupation type from the current flag-selected data. Enabling starts a coroutine that waits
 * until the room detector has a room and current data exists, then registers. Disabling cancels
 * that wait and unregisters. When the data sets checkEvery above zero, OnUpdate counts it down and
 * registers again, which restarts the countdown. Footprint size comes from the movement bounds or
 * an override; the base position is the last position shifted left by half the width in tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.NanoSystem;
using UnityEngine;

public class GridOccupationBehavior : MagicBehavior, IOnEnable, IOnDisable, IFlagable, IOnUpdate
{
    [Serializable]
    public class Couple : FlagDataCouple<GridOccupationData>
    {

    }
    [Serializable]
    public class CustomFlagToData : FlagToDataList<GridOccupationData, Couple>
    {

    }
    public enum Type
    {
        NanoCannotGo,
        NanoCannotBuild,
        NanoShouldNotBuild,
        NanoWall
    }
    public BaseControllerMovement move;
    public RoomChangeDetector roomC;
    public CustomFlagToData allData = new CustomFlagToData();
    /// <summary>
    /// Seconds until the next re-registration; zero or below means no periodic check is pending.
    /// </summary>
    float nextCheck = 0;
    public virtual Type OccupationType
    {
        get
        {
            return allData.CurrentData.type;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }

        if(roomC == null)
        {
            roomC = controller.GetComponentInChildren<RoomChangeDetector>();
        }
    }
    public virtual Vector2Int GetSize()
    {
        Vector3 rect = move.GetBounds().size;

        // A non-zero overrideSize replaces the bounds; sizeOffset is added in both cases.
        if (allData.CurrentData.overrideSize != Vector2Int.zero)
        {
            return allData.CurrentData.overrideSize + allData.CurrentData.sizeOffset;
        }

        // Width gets one cell beyond the rounded-up bounds: bounds of 2.3 by 1.2 give (3+1, 2) =
        // (4, 2) before sizeOffset.
        return new Vector2Int((int)Math.Ceiling(rect.x) + 1, (int)Math.Ceiling(rect.y)) + allData.CurrentData.sizeOffset;
    }

    public virtual Vector2 GetBasePosition()
    {
        // Shifts left by half the width rounded down, times tileSize. Widths 4 and 5 with tileSize
        // 0.5 both move 1 unit left (2 tiles), then basePositionOffset is added.
        return move.GetLastPos() - Vector2.right * Mathf.Floor(GetSize().x * 0.5f) * roomC.myRoom.tileSize + allData.CurrentData.basePositionOffset;
    }

    public virtual Vector2 GetBasePosition(Vector3 from)
    {
        // Same computation from a given point; z is lost in the Vector2 result.
        return from - Vector3.right * Mathf.Floor(GetSize().x * 0.5f) * roomC.myRoom.tileSize + allData.CurrentData.basePositionOffset;
    }

    public Vector2 GetLeftBottomPosition()
    {
        return move.GetControllerLeftBottom();
    }

    public void RemoveMe()
    {
        AttractorAndRepulsiveManager.UnRegister(this);
    }

    Coroutine addMeCoroutine;
    public void AddMe()
    {
        AttractorAndRepulsiveManager.Register(this, transform.position);

        // Restarts the periodic countdown, so the default checkEvery of -1 leaves OnUpdate idle.
        nextCheck = allData.CurrentData.checkEvery;

        // Cleared so OnDisableBehavior does not try to stop a wait that has already finished.
        addMeCoroutine = null;
    }
    public virtual void OnDisableBehavior()
    {
        if (addMeCoroutine != null)
        {
            CoroutineHandler.singleton.StopCoroutine(addMeCoroutine);
            addMeCoroutine = null;
        }

        RemoveMe();
    }
    public virtual void OnEnableBehavior()
    {
        // Registration waits until MyRoomIsNotNull holds, which is when the room and current data
        // read by the size and position methods exist.
        addMeCoroutine = MagicUtility.RunWhenTrue(CoroutineHandler.singleton, AddMe, MyRoomIsNotNull);
    }

    bool MyRoomIsNotNull()
    {
        return roomC != null && roomC.myRoom != null && allData.CurrentData != null;
    }

    public void SetThisFlags(List<Flag> flags)
    {
        // Only swaps the current data; a footprint that is already registered is not refreshed
        // here.
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public void OnUpdate()
    {
        if(nextCheck > 0)
        {
            nextCheck -= Time.deltaTime;
            // With checkEvery 2, this re-registers about every 2 seconds, since AddMe resets
            // nextCheck each time.
            if(nextCheck <= 0)
            {
                AddMe();
            }
        }
    }
}
