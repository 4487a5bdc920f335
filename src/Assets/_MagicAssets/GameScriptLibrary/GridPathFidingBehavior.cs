/*
 * Finds a grid path for a controller, from its current cell to the cell that holds Target, inside
 * the room its RoomChangeDetector reports. A room change rebinds the grid and reallocates the two
 * per-cell flag arrays. OnUpdate then reruns ComputeNextCellToGo every computeEvery seconds while
 * a target is set. The search is a best-first expansion ordered by steps taken plus Manhattan
 * distance, and the current settings (canFly, canClimbWalls) decide which of the eight neighbours
 * may be entered. The result is written into FoundPath as cell positions running from the target
 * back to the start.
 */
using System.Collections.Generic;
using Magic.NanoSystem;
using Magic.RoomEditor;
using UnityEngine;

using static Magic.NanoSystem.GridManager;


public class GridPathFidingBehavior : MagicBehavior, IOnUpdate, IOnEnable
{
    /// <summary>
    /// The search reads doUpdate, computeEvery, canFly and canClimbWalls from allData.CurrentData
    /// each time it uses them, so switching the current data takes effect on the next update.
    /// </summary>
    public GridPathFidingFlagToData allData = new GridPathFidingFlagToData();
    /// <summary>
    /// ComputeNextCellToGo fills this in reverse order: index 0 is the target cell and the last
    /// entry is the start cell. It is cleared before each scheduled search and stays empty when the
    /// target is ground or is not reached within the iteration cap.
    /// </summary>
    public List<Vector2Int> FoundPath { get; private set; } = new List<Vector2Int>();

    public RoomChangeDetector roomChangeDetector;
    public BaseControllerMovement move;

    /// <summary>
    /// World position to reach, converted to a cell with the room's WorldToCell on each search.
    /// Vector2.zero means no target, so a target exactly at the world origin is never searched.
    /// </summary>
    public Vector2 Target { get; set; } = Vector2.zero;

    /// <summary>
    /// Supplies a CellToTest for the start cell and for every neighbour found; PutUsedAvailable is
    /// called at the end of each search, after FoundPath has copied the positions it needs.
    /// </summary>
    private ClassPool<CellToTest> cellToTestPool = new ClassPool<CellToTest>(0, true);
    /// <summary>
    /// Open list of cells still to expand; it is scanned linearly for the lowest score.
    /// </summary>
    private List<CellToTest> currentCellsToCheck = new List<CellToTest>();
    /// <summary>
    /// Neighbours gathered by AddNewAdjCell for the cell being expanded, rebuilt on each expansion.
    /// </summary>
    private List<CellToTest> adjacentCells = new List<CellToTest>();
    private Vector2Int targetCell;
    /// <summary>
    /// Written during path reconstruction; it ends as the last cell read, which is the start cell
    /// when the parent chain is shorter than the cap.
    /// </summary>
    private Vector2Int nextTargetCell;
    /// <summary>
    /// Closed set indexed [x, y], allocated to the room's mapSize in RefreshCurrentGrid, so
    /// ComputeNextCellToGo needs a room to have been seen first.
    /// </summary>
    private bool[,] alreadyChecked;
    /// <summary>
    /// Marks cells that are currently in currentCellsToCheck, which gives constant-time membership
    /// tests instead of a search through the list.
    /// </summary>
    private bool[,] cellToCheckUsed;
    private bool showDebug;
    /// <summary>
    /// Seconds accumulated since the last search, compared against computeEvery in OnUpdate.
    /// </summary>
    private float timeSinceNotDone;

    public GridRunTime MyGridRuntime { get; private set; } = null;
    public Vector2Int MyCurrentCell { get; private set; } = new Vector2Int();

    private void ShowDebug()
    {
        showDebug = !showDebug;
    }

    public void OnDisableBehavior()
    {
        // Unsubscribing stops a disabled behaviour from rebinding and reallocating its arrays on
        // room changes.
        roomChangeDetector.OnRoomChanged -= RefreshCurrentGrid;
    }

    public void OnEnableBehavior()
    {
        // Initialises at once for the room already held, so the arrays exist before the first
        // search without waiting for the next OnRoomChanged event.
        if (roomChangeDetector.myRoom)
        {
            RefreshCurrentGrid(roomChangeDetector.myRoom);
        }

        roomChangeDetector.OnRoomChanged += RefreshCurrentGrid;
    }

    /// <summary>
    /// Fetches the new room's runtime grid, recomputes the current and target cells, and
    /// reallocates both flag arrays to mapSize; for example, a 20 by 12 room gives two bool[20, 12]
    /// arrays.
    /// </summary>
    private void RefreshCurrentGrid(RoomData newRoom)
    {
        MyGridRuntime = GridManager.singleton.GetCurrentGrid(newRoom);
        UpdateCurrentCell(newRoom);
        alreadyChecked = new bool[newRoom.mapSize.x, newRoom.mapSize.y];
        cellToCheckUsed = new bool[newRoom.mapSize.x, newRoom.mapSize.y];
    }

    private void UpdateCurrentCell(RoomData newRoom)
    {
        if (newRoom && move)
        {
            Vector2Int currentCell = newRoom.WorldToCell(move.GetPosition());

            MyCurrentCell = currentCell;
        }

        // The target cell comes from the detector's room rather than newRoom, so the two agree
        // when ComputeNextCellToGo passes myRoom.
        if (roomChangeDetector.myRoom)
        {
            targetCell = roomChangeDetector.myRoom.WorldToCell(Target);
            
        }
    }

    /// <summary>
    /// Fills only the references left unassigned, searching the controller's children, so values
    /// set elsewhere are kept.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (roomChangeDetector == null)
        {
            roomChangeDetector = controller.GetComponentInChildren<RoomChangeDetector>();
        }

        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }


    }

    public void OnUpdate()
    {

        if (!roomChangeDetector.myRoom)
        {
            return;
        }

        if (!allData.CurrentData.doUpdate)
        {
            return;
        }

        // A search runs on the first frame the accumulator exceeds computeEvery, and that frame's
        // deltaTime is not added. For example, computeEvery 0.5 at a steady 60 fps searches
        // roughly every 32 frames.
        if (timeSinceNotDone > allData.CurrentData.computeEvery)
        {
            timeSinceNotDone = 0;
            // Cleared even when no target is set, so removing the target leaves an empty path.
            FoundPath.Clear();

            if (Target != Vector2.zero)
            {
                ComputeNextCellToGo();
            }
        }
        else
        {
            timeSinceNotDone += Time.deltaTime;
        }
    }

    /// <summary>
    /// Runs one search from MyCurrentCell toward targetCell, refreshing both first. It clears the
    /// flag arrays, so RefreshCurrentGrid must already have run.
    /// </summary>
    public void ComputeNextCellToGo()
    {
        bool foundTarget = false;
        currentCellsToCheck.Clear();

        // Both flag arrays are reset so that nothing from the previous search marks a cell as
        // closed or open.
        System.Array.Clear(alreadyChecked, 0, alreadyChecked.Length);
        System.Array.Clear(cellToCheckUsed, 0, cellToCheckUsed.Length);

        UpdateCurrentCell(roomChangeDetector.myRoom);
        TileData targetTile = roomChangeDetector.myRoom.GetGroundTileAtCoords(targetCell.x, targetCell.y);

        // A target cell that IsAnyGround accepts ends the search with FoundPath empty; this return
        // comes before any pooled cell is taken.
        if (roomChangeDetector.myRoom.IsAnyGround(targetTile))
        {
            return;
        }

        CellToTest firstCell = cellToTestPool.GetNextAvailable();
        CellToTest current = null;

        firstCell.pos = MyCurrentCell;
        firstCell.distanceToStart = 0;
        // The start cell scores just its Manhattan distance; for example, start (2,3) and target
        // (5,1) give 3 + 2 = 5.
        firstCell.distanceToTarget = GetDistance(firstCell.pos.x, firstCell.pos.y, targetCell.x, targetCell.y);
        firstCell.parent = null;

        currentCellsToCheck.Add(firstCell);

        // Caps expansions at 300; a target that needs more expansions than that yields no path
        // rather than a partial one.
        int maxIterations = 0;
        // Get minimum distance

        while (currentCellsToCheck.Count > 0 && maxIterations < 300)
        {

            maxIterations++;

            // Picks the cell with the lowest steps plus distance; on a tie, the one added earlier
            // wins.
            current = GetCellWithMinimumDistance(currentCellsToCheck);

            // The cell moves from open to closed, and both flags are updated so AddNewAdjCell
            // skips it and the open test no longer sees it.
            alreadyChecked[current.pos.x, current.pos.y] = true;
            currentCellsToCheck.Remove(current);
            cellToCheckUsed[current.pos.x, current.pos.y] = false;


            // current is left pointing at the target cell, so the parent walk below starts there.
            if (current.pos == targetCell)
            {
                foundTarget = true;
                break;
            }

            adjacentCells.Clear();

            // We get every 8 [direction around]
            Vector2Int posToCheck;

            // For left and right, the neighbour must not be ground. A walker also needs ground of
            // any kind under the current cell or under the neighbour; a flyer does not.
            posToCheck = current.pos;
            posToCheck.x -= 1;
            CheckLeftOrRightAdjCell(current, posToCheck);

            posToCheck = current.pos;
            posToCheck.x += 1;
            CheckLeftOrRightAdjCell(current, posToCheck);

            // Moving down only needs the cell below to be free of ground, for flyers and walkers
            // alike.
            posToCheck = current.pos;
            posToCheck.y -= 1;
            CheckAdjCell(current, posToCheck);

            // Moving up is allowed only for flyers, or for climbers with ground beside the current
            // cell.
            posToCheck = current.pos;
            posToCheck.y += 1;
            CheckUpAdjCell(current, posToCheck);

            // Each diagonal needs its own cell and both orthogonal cells sharing its corner to be
            // free, so the path cannot pass between two blocks that touch at a corner; canFly is
            // not consulted.
            posToCheck = current.pos;
            posToCheck.x -= 1;
            posToCheck.y += 1;
            CheckUpLeftAdjCell(current, posToCheck);

            posToCheck = current.pos;
            posToCheck.x += 1;
            posToCheck.y += 1;
            CheckUpRightAdjCell(current, posToCheck);

            posToCheck = current.pos;
            posToCheck.x -= 1;
            posToCheck.y -= 1;
            CheckLeftDownAdjCell(current, posToCheck);

            posToCheck = current.pos;
            posToCheck.x += 1;
            posToCheck.y -= 1;
            CheckRightDownAdjCell(current, posToCheck);

            for (int i = 0; i < adjacentCells.Count; i++)
            {
                // A new cell gets the parent's steps plus 1 and records current as its parent for
                // the reconstruction. For example, a neighbour of a cell 4 steps out, at Manhattan
                // distance 3, scores 5 + 3 = 8.
                if (!CurrentCellsAlreadyContains(adjacentCells[i].pos))
                {
                    adjacentCells[i].distanceToStart = current.distanceToStart + 1;
                    adjacentCells[i].distanceToTarget = GetDistance(adjacentCells[i].pos.x, adjacentCells[i].pos.y, targetCell.x, targetCell.y);
                    adjacentCells[i].parent = current;

                    currentCellsToCheck.Add(adjacentCells[i]);

                    cellToCheckUsed[adjacentCells[i].pos.x, adjacentCells[i].pos.y] = true;
                }
                else
                {
                    int distance = current.distanceToStart + 1 + adjacentCells[i].distanceToTarget;
                    int other = adjacentCells[i].distanceToStart + adjacentCells[i].distanceToTarget;

                    if (distance < other)
                    {
                        adjacentCells[i].distanceToStart = current.distanceToStart + 1;
                        adjacentCells[i].parent = current;
                    }
                }
            }

        }


        // Walks the parent links from the target back to the start cell, whose parent is null; the
        // cap of 300 bounds the walk.
        if (foundTarget)
        {
            maxIterations = 0;
            while (current != null && maxIterations < 300)
            {
                nextTargetCell = current.pos;
                FoundPath.Add(current.pos);

                maxIterations++;

                current = current.parent;
            }
        }

        // Called only after the path is read, because FoundPath keeps positions and never
        // CellToTest references.
        cellToTestPool.PutUsedAvailable();
    }

    private bool AlreadyCheckedContains(Vector2Int pos)
    {
        return alreadyChecked[pos.x, pos.y];
    }

    private bool CurrentCellsAlreadyContains(Vector2Int pos)
    {
        return cellToCheckUsed[pos.x, pos.y];
    }

    #region CheckCellAdjacentCode
    /// <summary>
    /// lowest is the cell being expanded, and the climb test looks beside that cell, not beside the
    /// cell above it; for example, expanding (4,2) toward (4,3) checks (5,2) and (3,2).
    /// </summary>
    private void CheckUpAdjCell(CellToTest lowest, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
            {
                if (allData.CurrentData.canFly)
                {
                    AddNewAdjCell(lowest, currentAdj);
                    return;
                }

                if (allData.CurrentData.canClimbWalls)
                {
                    if (roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(lowest.pos.x + 1, lowest.pos.y))
                        || roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(lowest.pos.x - 1, lowest.pos.y)))
                    {
                        AddNewAdjCell(lowest, currentAdj);
                    }
                }
            }
        }
    }

    private void CheckLeftOrRightAdjCell(CellToTest parent, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            if (allData.CurrentData.canFly)
            {
                AddNewAdjCell(parent, currentAdj);
                return;
            }

            if (roomChangeDetector.myRoom.IsAnyGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(parent.pos.x, parent.pos.y-1))
                || roomChangeDetector.myRoom.IsAnyGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y-1)))
            {
                AddNewAdjCell(parent, currentAdj);
            }
        }
    }

    private void CheckAdjCell(CellToTest parent, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            AddNewAdjCell(parent, currentAdj);
        }
    }

    private void CheckUpLeftAdjCell(CellToTest parent, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x + 1, currentAdj.y)))
            {
                if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y - 1)))
                {
                    AddNewAdjCell(parent, currentAdj);
                }
            }
        }
    }

    private void CheckUpRightAdjCell(CellToTest parent, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x-1, currentAdj.y)))
            {
                if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y-1)))
                {
                    AddNewAdjCell(parent, currentAdj);
                }
            }
        }
    }

    private void CheckLeftDownAdjCell(CellToTest parent, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x+1, currentAdj.y)))
            {
                if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y+1)))
                {
                    AddNewAdjCell(parent, currentAdj);
                }
            }
        }
    }

    void CheckRightDownAdjCell(CellToTest parent, Vector2Int currentAdj)
    {
        if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y)))
        {
            if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x-1, currentAdj.y)))
            {
                if (!roomChangeDetector.myRoom.IsGroundOrTemporaryGround(roomChangeDetector.myRoom.GetGroundTileAtCoords(currentAdj.x, currentAdj.y+1)))
                {
                    AddNewAdjCell(parent, currentAdj);
                }
            }
        }
    }

    /// <summary>
    /// Closed cells are skipped. A cell that is already open still gets a fresh pooled entry here,
    /// and the caller's open-flag check decides whether that entry is queued.
    /// </summary>
    private void AddNewAdjCell(CellToTest parent, Vector2Int currentAdjPos)
    {
        if (AlreadyCheckedContains(currentAdjPos))
        {
            return;
        }

        CellToTest currentAdj = cellToTestPool.GetNextAvailable();

        currentAdj.pos = currentAdjPos;
        currentAdj.distanceToTarget = 0;
        currentAdj.distanceToStart = 0;
        currentAdj.parent = null;

        adjacentCells.Add(currentAdj);

    }
    #endregion

    /// <summary>
    /// Linear scan for the smallest steps plus distance. It returns null only for an empty list,
    /// which the caller's loop condition excludes, and the strict comparison keeps the first
    /// minimum.
    /// </summary>
    private CellToTest GetCellWithMinimumDistance(List<CellToTest> list)
    {
        CellToTest lowest = null;
        float minimumDistance = float.MaxValue;

        for (int i = 0; i < list.Count; i++)
        {

            float dist = list[i].distanceToTarget + list[i].distanceToStart;

            if (dist < minimumDistance)
            {
                lowest = list[i];
                minimumDistance = list[i].distanceToTarget + list[i].distanceToStart;
            }
        }

        return lowest;
    }

    /// <summary>
    /// Manhattan distance; a diagonal step lowers it by 2 while costing one step.
    /// </summary>
    private int GetDistance(int x, int y, int targetX, int targetY)
    {
        return Mathf.Abs(targetX - x) + Mathf.Abs(targetY - y);
    }

    /// <summary>
    /// A search node: pos is the cell, parent links back toward the start, distanceToStart counts
    /// the steps taken and distanceToTarget holds the Manhattan estimate.
    /// </summary>
    public class CellToTest
    {
        public Vector2Int pos;
        public CellToTest parent;
        public int distanceToTarget;
        public int distanceToStart;
    }

    /// <summary>
    /// Closed, non-generic subclasses that let Unity serialize the flag-to-data containers holding
    /// GridPathFidingData.
    /// </summary>
    [System.Serializable]
    public class GridPathFidingCouple : FlagDataCouple<GridPathFidingData>
    { }

    [System.Serializable]
    public class GridPathFidingFlagToData : FlagToDataList<GridPathFidingData, GridPathFidingCouple>
    { }
}
