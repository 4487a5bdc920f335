/*
 * Places tiles around this object when it is enabled and can remove them when it is disabled.
 * Flags choose which SetTileOnEnableData is current. OnEnable resets room detection and clears the
 * recorded cells. It then hands EffectiveAction to a coroutine on the shared CoroutineHandler,
 * gated by MyRoomIsNotNull. EffectiveAction fills only cells whose ground is empty and records
 * them. OnDisable removes exactly those recorded cells when setToNoneOnDisable is set.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.RoomEditor;
using UnityEngine;

public class SetTileOnEnable : MagicBehavior, IFlagable
{
    public ChangeTileTypeBehavior changeTile;

    /// <summary>
    /// Holds only the cells that were empty when tiles were placed, so pre-existing ground is never
    /// removed on disable.
    /// </summary>
    List<Vector2Int> effectiveChangedCells = new List<Vector2Int>();

    public CustomFlagToData allData = new CustomFlagToData();
    [Serializable] public class Couple : FlagDataCouple<SetTileOnEnableData> { }
    [Serializable] public class CustomFlagToData : FlagToDataList<SetTileOnEnableData, Couple> { }

    /// <summary>
    /// Both OnEnable and OnDisable read CurrentData, so flags chosen here decide which offsets and
    /// tile type apply.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        this.allData.RefreshCurrentDataFromFlags(flags);
    }

    public void OnDisable()
    {
        try
        {
            if (this.allData != null)
            {
                var data = allData.CurrentData;

                if (data.setToNoneOnDisable)
                {
                    for (int i = 0; i < effectiveChangedCells.Count; i++)
                    {
                        this.changeTile.RemoveTileAtIndex(effectiveChangedCells[i], TileType.Plateformer);
                    }
                }
            }
        }
        catch(Exception e)
        {
            MagicDebug.DebugLogError("is null? : " + this.allData, null);
            MagicDebug.DebugLogError("SetTileOnEnable on " + this.controller.gameObject.name + "   " + e.Message + e.StackTrace, null);
        }

        // Runs outside the try, so even a failed removal leaves no stale cells for the next
        // enable.
        this.effectiveChangedCells.Clear();
    }
    public void OnEnable()
    {
        this.changeTile.roomDetect.ResetAll(true);

        this.effectiveChangedCells.Clear();

        // WorldToCell needs a room, so placement waits on MyRoomIsNotNull after the reset above.
        SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(MagicUtility.RunWhenTrue(EffectiveAction, MyRoomIsNotNull));
    }

    bool MyRoomIsNotNull()
    {
        return this.changeTile.roomDetect.myRoom != null;
    }

    void EffectiveAction()
    {
        // The object may have been disabled before a room was found, and placing tiles then would
        // leave them unrecorded by OnDisable.
        if (!this.gameObject.activeInHierarchy)
            return;

        try
        {
            var data = allData.CurrentData;
        
            Vector2Int myPos = this.changeTile.roomDetect.myRoom.WorldToCell(this.controller.Transform.position);
            for (int i = 0; i < data.allPositionsToSet.Length; i++)
            {
                // Offsets are relative to the object's cell: myPos (3,5) plus offset (1,-1) gives
                // cell (4,4).
                Vector2Int cell = new Vector2Int(myPos.x + data.allPositionsToSet[i].x, myPos.y + data.allPositionsToSet[i].y);
                if (this.changeTile.roomDetect.myRoom.GetGroundTileAtCoords(cell).type == TileType.None)
                {
                    this.effectiveChangedCells.Add(cell);
                }
            }
            for (int i = 0; i < this.effectiveChangedCells.Count; i++)
            {
                this.changeTile.AddTileAtIndex(data.tileType, this.effectiveChangedCells[i], false);
            }
        }
        catch(Exception e)
        {
            MagicDebug.DebugLogError("SetTileOnEnable on " + this.controller.gameObject.name + "   " + e.Message + e.StackTrace, null);
        }
    }

    protected override void LinkAllDependencies()
    {
        if (this.changeTile == null)
        {
            // Used only when no ChangeTileTypeBehavior was assigned.
            this.changeTile = this.controller.GetComponentInChildren<ChangeTileTypeBehavior>();
        }
    }
}
