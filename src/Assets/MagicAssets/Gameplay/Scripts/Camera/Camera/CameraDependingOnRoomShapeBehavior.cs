/*
 * Shifts the player camera when the player nears a room side that is solid wall. Enabling
 * subscribes to the room's change event and scans the current room's border tiles to flag which of
 * the four sides have no opening, and update repeats that scan about once per second. Every frame,
 * each flagged side is tested against the player's cell, and the matching offsets from the
 * flag-selected data are summed into a target that the applied offset eases toward. The result
 * goes to the camera singleton's RuntimeOffset2, which disabling sets back to zero.
 */
using Magic.RoomEditor;
using System.Collections.Generic;
using System;
using Sirenix.OdinInspector;
using UnityEngine;

public class CameraDependingOnRoomShapeBehavior : MagicBehavior, IOnEnable, IOnDisable, IFlagable, IOnUpdate
{
    [Serializable] public class Couple : FlagDataCouple<CameraDependingOnRoomShapeData> { }
    [Serializable] public class FlagToData : FlagToDataList<CameraDependingOnRoomShapeData, Couple> { }
    /// <summary>
    /// Per-flag tuning sets. CurrentData is the set picked by the last SetThisFlags call and is
    /// read every frame.
    /// </summary>
    public FlagToData allData = new FlagToData();

    public PatternDetector pattern;
    public BaseControllerMovement move;
    /// <summary>
    /// Only fills references left unassigned, searching the controller's children, so inspector
    /// assignments take precedence.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (pattern == null)
        {
            pattern = controller.GetComponentInChildren<PatternDetector>();
        }

        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
    }

    public void OnDisableBehavior()
    {
        //pensé pour ne pas impacter les autres cameras behaviors
        pattern.room.OnRoomChanged -= OnChangeRoom;
        // Only the camera offset is zeroed. currentAppliedOffset keeps its value, so re-enabling
        // resumes easing from where it stopped.
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.RuntimeOffset2 = Vector3.zero;
    }

    public void OnEnableBehavior()
    {
        ResetDoorPos();
        pattern.room.OnRoomChanged += OnChangeRoom;
        targetOffset = Vector3.zero;
        // Computes the door flags for the room already current instead of waiting for a change
        // event or the one-second rescan.
        OnChangeRoom(pattern.room.myRoom);
    }

    void ResetDoorPos()
    {
        noDoorDown = false;
        noDoorLeft = false;
        noDoorRight = false;
        noDoorUp = false;

    }
    void ResetDoorPosAllTrue()
    {
        noDoorDown = true;
        noDoorLeft = true;
        noDoorRight = true;
        noDoorUp = true;
    }

    private void OnChangeRoom(RoomData r)
    {
        // A null room leaves the previous door flags untouched.
        if (r)
        {
            CheckDoors();
        }
    }

    void CheckDoors()
    {
        // Clearing first means that without a room every side counts as open, so no offset can
        // apply.
        ResetDoorPos();
        if (pattern.room.myRoom == null) return;
        // Every side starts closed and reopens as soon as one of its border tiles is not Wall. For
        // example, a bottom row of walls with one floor tile at x=2 gives noDoorDown false.
        ResetDoorPosAllTrue();
        for (int i = 0; i < pattern.room.myRoom.mapSize.x; i++)
        {
            TileData tileDown = pattern.room.myRoom.GetGroundTileAtCoords(i, 0);
            if (tileDown.type != TileType.Wall)
            {
                noDoorDown = false;
            }
            TileData tileUp = pattern.room.myRoom.GetGroundTileAtCoords(i, pattern.room.myRoom.mapSize.y-1);
            if (tileUp.type != TileType.Wall)
            {
                noDoorUp = false;
            }
        }

        for (int j = 0; j < pattern.room.myRoom.mapSize.y; j++)
        {
            TileData tileLeft = pattern.room.myRoom.GetGroundTileAtCoords(0, j);
            if (tileLeft.type != TileType.Wall)
            {
                noDoorLeft = false;
            }
            TileData tileRight = pattern.room.myRoom.GetGroundTileAtCoords(pattern.room.myRoom.mapSize.x - 1, j);
            if (tileRight.type != TileType.Wall)
            {
                noDoorRight = false;
            }
        }
    }
    bool PlayerAtBottomOfMap()
    {
        if (!pattern.room.myRoom)
        {
            return false;
        }

        // Walks down from the player's bottom cell and fails if the first cell passing CheckCell
        // is more than the configured distance away. This scan also stops at y=0. From there,
        // every cell down to y=1 must pass, and y=0 itself is not tested. Example with distance
        // 10: the player is at y=6, the first passing cell is at y=3 after 3 steps, and y=3 to y=1
        // all pass, so the result is true.
        Vector2Int posBottom = pattern.room.myRoom.WorldToCell(move.GetControllerBottom());
        int distanceMax=0;
        while (!pattern.CheckCell(posBottom) && posBottom.y > 0)
        {
            posBottom.y--;
            distanceMax++;
            if (distanceMax > allData.CurrentData.maxDistanceToFirstWallToApplyOffset)
            {
                return false;
            }
        }
        //trouve un mur en premier
        while (posBottom.y > 0)
        {
            if (!pattern.CheckCell(posBottom))
            {
                return false;
            }
            posBottom.y--;
        }
        return true;
    }
    
    bool PlayerAtTopOfMap()
    {
        if (!pattern.room.myRoom)
        {
            return false;
        }

        // Mirrors the bottom test going up, but it is bounded by mapSize.y, so the top row itself
        // is tested.
        Vector2Int posBottom = pattern.room.myRoom.WorldToCell(move.GetControllerBottom());
        int distanceMax = 0;
        while (!pattern.CheckCell(posBottom) && posBottom.y < pattern.room.myRoom.mapSize.y)
        {
            posBottom.y++;
            distanceMax++;
            if (distanceMax > allData.CurrentData.maxDistanceToFirstWallToApplyOffset)
            {
                return false;
            }
        }
        while (posBottom.y < pattern.room.myRoom.mapSize.y)
        {
            if (!pattern.CheckCell(posBottom))
            {
                return false;
            }
            posBottom.y++;
        }
        return true;
    }
    
    bool PlayerAtLeftOfMap()
    {
        if (!pattern.room.myRoom)
        {
            return false;
        }

        // Same as the bottom test along x toward column 0, which is not tested.
        Vector2Int posBottom = pattern.room.myRoom.WorldToCell(move.GetControllerBottom());
        int distanceMax = 0;
        while (!pattern.CheckCell(posBottom) && posBottom.x > 0)
        {
            posBottom.x--;
            distanceMax++;
            if (distanceMax > allData.CurrentData.maxDistanceToFirstWallToApplyOffset)
            {
                return false;
            }
        }
        //trouve un mur en premier
        while (posBottom.x > 0)
        {
            if (!pattern.CheckCell(posBottom))
            {
                return false;
            }
            posBottom.x--;
        }
        return true;
    }
    
    bool PlayerAtRightOfMap()
    {
        if (!pattern.room.myRoom)
        {
            return false;
        }

        // Same as the top test along x, up to and including the last column.
        Vector2Int posBottom = pattern.room.myRoom.WorldToCell(move.GetControllerBottom());
        int distanceMax = 0;
        while (!pattern.CheckCell(posBottom) && posBottom.x < pattern.room.myRoom.mapSize.x)
        {
            posBottom.x++;
            distanceMax++;
            if (distanceMax > allData.CurrentData.maxDistanceToFirstWallToApplyOffset)
            {
                return false;
            }
        }
        while (posBottom.x < pattern.room.myRoom.mapSize.x)
        {
            if (!pattern.CheckCell(posBottom))
            {
                return false;
            }
            posBottom.x ++;
        }
        return true;
    }
    /// <summary>
    /// Seconds accumulated since the last door rescan.
    /// </summary>
    float lastCheck ;
    const float CHECK_EVERY = 1;
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public void OnUpdate()
    {
        lastCheck += Time.deltaTime;
        if (lastCheck > CHECK_EVERY)
        {
            // Resetting to 0 rather than subtracting drops the overshoot, so rescans are at least
            // a second apart. The player test and easing still run every frame.
            lastCheck = 0;
            CheckDoors();
        }
        CheckPlayerSituation();
        ApplyCamMove();
    }

    void CheckPlayerSituation()
    {
        // The else chains make bottom win over top and left win over right, but one vertical and
        // one horizontal offset can add up. With the defaults, bottom plus left gives (3.5, 3.5,
        // 0).
        targetOffset = Vector3.zero;
        if (noDoorDown&&PlayerAtBottomOfMap())
        {
            targetOffset += allData.CurrentData.noDoorDownOffset;
        }else
        if (noDoorUp && PlayerAtTopOfMap())
        {
            targetOffset += allData.CurrentData.noDoorUpOffset;
        }
        if (noDoorLeft && PlayerAtLeftOfMap())
        {
            targetOffset += allData.CurrentData.noDoorLeftOffset;
        }
        else if (noDoorRight && PlayerAtRightOfMap())
        {
            targetOffset += allData.CurrentData.noDoorRightOffset;
        }

    }

    Vector3 currentAppliedOffset;
    Vector3 targetOffset;
    bool noDoorDown;
    bool noDoorLeft;
    bool noDoorRight;
    bool noDoorUp;

    void ApplyCamMove()
    {
        // The factor is changeCamSpeed times frame time, e.g. 2 x 0.016 = 0.032, which closes
        // about 3% of the remaining gap per frame, so the easing depends on frame rate.
        // Vector3.Lerp clamps the factor at 1.
        currentAppliedOffset = Vector3.Lerp(currentAppliedOffset,
            targetOffset,
            allData.CurrentData.changeCamSpeed * Time.deltaTime);
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.RuntimeOffset2 = currentAppliedOffset;
    }

}
