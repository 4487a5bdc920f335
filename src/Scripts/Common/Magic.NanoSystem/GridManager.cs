/*
 * Keeps per-room cost grids that steer movement toward attractors, for the player's room and the
 * rooms around it. Each room gets a pooled GridRunTime holding a working grid, a bonus grid, a
 * published final grid, an attractor grid and an occupation grid. Update on the main thread picks
 * the rooms and flags grids for regeneration. A worker thread, or the obsolete coroutine path,
 * refreshes occupation and then floods each flagged grid outward from its attractor cells, after
 * spreading repulsive bonuses. A finished flood is copied into the final grid, which the static
 * direction helpers read. roomToGrid is locked because both threads create and look up grids.
 */
using Magic.Cinematic;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Magic.RoomEditor;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Helpers;
using DefaultNamespace.General;
using UnityEngine.Serialization;
using System.Linq;
namespace Magic.NanoSystem
{
    /// <summary>
    /// Reached through SingletonMagic; the static helpers further down use the singleton's index
    /// buffer and room map, so they need a live instance.
    /// </summary>
    public class GridManager : global::SingletonMagic<GridManager>
    {
        #region Class
        /// <summary>
        /// One goal cell for the flood. gridPosition is a cell of relatedRoomData, and
        /// attractivenessValue sets the cost of each step away from it as 1 divided by the value.
        /// With 0.1 every step costs 10, and with 2 every step costs 0.5, so a higher value keeps
        /// low, attractive numbers further from the cell.
        /// </summary>
        [Serializable]
        public class Attractor
        {
            /// <summary>
            /// Set at runtime and kept out of serialization. Read as a cell of relatedRoomData's
            /// grids, never of the grid being flooded.
            /// </summary>
            [NonSerialized] public Vector2Int gridPosition;
            public Vector2                    offsetPosition;
            public PooledObject               feedbackPooledComp {get; set;}
            [NonSerialized] public RoomData relatedRoomData;
            public                 bool     alreadySpawningToFill {get; set;}
            [NonSerialized] public bool     spawnFeedback;
            /// <summary>
            /// MinAttribute only limits inspector input. A value set from code is not clamped
            /// before it is used as a divisor.
            /// </summary>
            [MinAttribute(0.1f)] public float    attractivenessValue = 0.1f;
            public                 int    objectType = 1;
            public AttractorWithDependance attractorRelated;
        }

        /// <summary>
        /// A source of extra cost for the flood. baseDistance is written to the bonus grid at its
        /// own cell, and each step outward subtracts perCellChange. With 10 and 1, cells one to
        /// nine steps away get 9 down to 1, and a cell holding 1 spreads no further because 1 - 1
        /// is not above zero.
        /// </summary>
        [Serializable]
        public class Repulsive
        {
            [NonSerialized] [HideInInspector]
            public Vector2Int gridPosition;
            public float baseDistance = 10f;
            public float perCellChange = 1f;
        }
        #endregion

        #region Common variables
        /// <summary>
        /// Starting value of every working-grid cell and the value forced onto wall cells and
        /// occupation-3 cells. The direction helpers skip any neighbour whose value is not below
        /// it.
        /// </summary>
        public const float MAX_VAL = 999f;
        public const float MIN_VAL = 1f;
        /// <summary>
        /// When false, Start starts no worker, and Update only rebuilds the room lists, so no grid
        /// is created, flagged or refreshed.
        /// </summary>
        [Header("Update data")] public bool     generateGrids = true;
        /// <summary>
        /// Turns on both the reset of bonus grids and the repulsive spread that adds cost to
        /// attractor steps. When it is off, bonus grids keep whatever they held.
        /// </summary>
        public                         bool     useRepulsives;
        
        /// <summary>
        /// Budget before the worker sleeps a frame, or the coroutine yields, and the counter
        /// resets. The attractor flood counts one per wave, while the repulsive spread counts one
        /// per cell that spreads.
        /// </summary>
        public                         int      maxComputePerFrame = 300;
        /// <summary>
        /// Update refreshes once cptFrames exceeds this value. With 10, a refresh happens on every
        /// eleventh frame.
        /// </summary>
        public                         int      refreshEveryFrames = 10;
        [FormerlySerializedAs("valBonusStaticNano")]
        public                         float    valBonusTemporaryGround = -1f;
        /// <summary>
        /// Added when the target cell's occupation value is 0 or more, but only while the candidate
        /// is still below this amount. A candidate of 3 becomes 503, and a path already at 503
        /// crossing another occupied cell gains nothing more.
        /// </summary>
        public                         float    valBonusOccupedcell     = 500;
        public                         int      neighbourDepthCompute = 1;
        /// <summary>
        /// Seconds that Update accumulates before asking AttractorAndRepulsiveManager to recompute
        /// the attractor and repulsive rooms.
        /// </summary>
        public                         float    recomputeAttractorsEvery = 1f;
        /// <summary>
        /// Read only in Start. It picks the obsolete coroutine loop instead of the worker thread.
        /// </summary>
        public                         bool     useCoroutineInsteadOfThread;
        /// <summary>
        /// These four flags filter attractor seeds in the threaded flood only. The coroutine path
        /// instead seeds only cells whose occupation value is below zero.
        /// </summary>
        public                         bool     disableAttractorInGround = true;
        public                         bool     disableAttractorInTemporaryGround;
        public                         bool     disableAttractorInOccupationCell;
        public                         bool     disableAttractorInOccuped;
        /// <summary>
        /// Added to an attractor's attractivenessValue when the flooded cell's tile is
        /// ArtefactProtection or Occuped, which lowers the step cost there. With both at 0.1 the
        /// cost drops from 1/0.1 = 10 to 1/0.2 = 5.
        /// </summary>
        public                         float    bonusAttractivenessTempOrOccupedCell = 0.1f;
        [Header("Other data")] public float defaultTemporaryOccupationTime = 5f;
        [Header("Debug")] public bool showDebug = true;
        public float MaxDistance = 15f;
        public bool skipFarRoom = true;
        #endregion

        #region Properties
        /// <summary>
        /// Holds every GridRunTime made by GenerateRoom, through Generate with add set to true.
        /// Entries leave only through ReleaseGrid or ResetAll. The worker scans this list for grids
        /// whose generating flag is set.
        /// </summary>
        public         List<GridRunTime> CurrentGrids {get; private set;} = new();
        /// <summary>
        /// Rebuilt by GetRoomsToUpdate to hold just the player's room. The floods identify the
        /// player's grid by comparing against index 0.
        /// </summary>
        public         List<RoomData>    RoomDataToUpdate {get; private set;} = new();
        /// <summary>
        /// Rooms whose occupation the worker refreshes: the player's room, its closeRooms, and any
        /// neighbours not already listed. Rooms that drop out of it are handled by
        /// RoomNotUpdatedAnymore.
        /// </summary>
        public         List<RoomData>    UpdatedRooms {get; private set;} = new();
        /// <summary>
        /// Scratch list for the next UpdatedRooms. Keeping it separate lets the old list be
        /// compared against the new one before it is replaced.
        /// </summary>
        public         List<RoomData>    UpdatedRoomsBuffer {get; private set;} = new();
        /// <summary>
        /// Filled by AttractorAndRepulsiveManager before each flood. Used as the seed list instead
        /// of the room's own attractors when the grid belongs to the player's room.
        /// </summary>
        public         List<Attractor>   AttractorsFromPlayerAndCloseRooms {get; private set;} = new();
        #endregion

        /// <summary>
        /// Pools that GenerateRoom draws from and ReleaseGrid returns to, so records and grids are
        /// reused rather than reallocated per room.
        /// </summary>
        private ClassPool<GridRunTime> gridRunTimeCreatorPool                   = new(3, false);
        private ClassPool<Grid<float>> gridPool                                 = new(3, false);
        private ClassPool<Grid<short>> gridShortPool                            = new(3, false);
        private ClassPool<Grid<Attractor>> gridAttractorPool                    = new(3, false);
        /// <summary>
        /// Supplies the wave entries of the attractor flood. Entries are taken when a cell is
        /// seeded or improved and put back after the cell has been expanded.
        /// </summary>
        private ClassPool<CellWithAttractorToCheck> cellToCheckPool             = new(30, false);
        private ClassPool<RepulsiveToCheck> cellToCheckRepulsivePool            = new(5, false);
        /// <summary>
        /// Next wave of the attractor flood, filled by CheckThisCell and then moved into the grid's
        /// attractorCellsToCheck.
        /// </summary>
        private List<CellWithAttractorToCheck> buffer                           = new();
        /// <summary>
        /// Next wave of the repulsive spread, filled by CheckThisCell in repulsive mode.
        /// </summary>
        private List<RepulsiveToCheck> bufferBonus                              = new();
        /// <summary>
        /// Current wave of the repulsive spread. It is shared across grids, like the other buffers
        /// here, so only one flood may run at a time.
        /// </summary>
        private List<RepulsiveToCheck> celltoCheckRepulseBuffer                 = new();
        /// <summary>
        /// Flat indices of the cells marked during one RefreshOccuptionGrid call. Any cell not
        /// listed is reset to -1 afterwards. The static occupation helpers share it through the
        /// singleton.
        /// </summary>
        private List<int> indexBuffer                                           = new();
        /// <summary>
        /// Work counter used by both flood kinds and kept across grids. It is not reset when a new
        /// grid starts.
        /// </summary>
        private int     cptYield;
        private int     cptFrames;
        private Thread  generationUpdateThread;
        private float   timeSinceLastRecompute;
        /// <summary>
        /// Cleared by OnDestroy. The worker checks it once at the top of each pass, so the pass
        /// already running finishes first.
        /// </summary>
        private bool    shouldThreadExecute = true;
        /// <summary>
        /// Starts either the coroutine or a named background thread, only when generateGrids is
        /// set. ResetAll is hooked to the unload notifier in every case.
        /// </summary>
        public  void Start()
        {
            if (generateGrids)
            {
                if (useCoroutineInsteadOfThread)
                {
                    StartCoroutine(GenerationUpdate());
                }
                else
                {
                    generationUpdateThread                       = new Thread(GenerationUpdateThread);
                    generationUpdateThread.Name                  = "GridUpdate";
                    generationUpdateThread.Start();
                }
            }
            LoadSchedulerNotifier.OnUnloadEnd += ResetAll;
        }

        /// <summary>
        /// Empties the tracked lists and the room map. With CurrentGrids empty, Update goes back to
        /// calling GetRoomsToUpdate every frame, which recreates grids for the player's
        /// surroundings on demand.
        /// </summary>
        private void ResetAll()
        {
            if (generateGrids)
            {
                CurrentGrids?.Clear();
                RoomDataToUpdate?.Clear();
                UpdatedRooms?.Clear();

                roomToGrid?.Clear();

                AttractorAndRepulsiveManager.ResetAll();
            }
        }

        /// <summary>
        /// Only signals the worker loop. It does not wait for the thread to exit.
        /// </summary>
        public void OnDestroy()
        {
            shouldThreadExecute = false;
        }
        
        #region Update
        
        
        /// <summary>
        /// While no grid exists, the room lists are rebuilt every frame, and that also creates
        /// grids when generateGrids is set. Once grids exist, the work only happens every
        /// refreshEveryFrames + 1 frames. The attractor recompute timer runs separately.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            if (CurrentGrids.Count > 0)
            {
                cptFrames++;
                // cptFrames is reset only after a refresh, so the interval holds whichever branch
                // runs.
                if (cptFrames > refreshEveryFrames)
                {
                     if (generateGrids)
                    {
                        RefreshAllNeededGrids();
                    }
                     else
                     {
                         GetRoomsToUpdate();
                     }
                     cptFrames = 0;
                }
            }
            else
            {
                GetRoomsToUpdate();
            }
            #region Attractors
            if (generateGrids)
            {
                // The frame that fires resets the timer to zero without adding that frame's
                // deltaTime.
                if (timeSinceLastRecompute > recomputeAttractorsEvery)
                {
                    timeSinceLastRecompute = 0f;
                    AttractorAndRepulsiveManager.RecomputeRoomsOfAttractorsRepulsives();
                }
                else
                {
                    timeSinceLastRecompute += Time.deltaTime;
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Rebuilds the player's room set. The player's room is placed first in both lists, then
        /// each close room is added, then each neighbour not already present. When generateGrids is
        /// set, each listed room gets a grid created on demand. With no player or no current room,
        /// both lists are emptied while UpdatedRooms is left as it was.
        /// </summary>
        public void GetRoomsToUpdate()
        {
            var player = PlayerSpawner.GetFirstPlayer();
            this.RoomDataToUpdate.Clear();
            this.UpdatedRoomsBuffer.Clear();
            if (player && player.roomChange.myRoom)
            {
                // Keeps LevelManager's idea of the player's room in step with the room used here.
                LevelManager.singleton.CurrentPlayerRoom = player.roomChange.myRoom;
                if (generateGrids)
                {
                    GetGridCorrespondingToRoom(player.roomChange.myRoom);
                }
                this.RoomDataToUpdate.Add(player.roomChange.myRoom);
                this.UpdatedRoomsBuffer.Add(player.roomChange.myRoom);
                // Close rooms are added without a duplicate check. Neighbours are checked against
                // the buffer first.
                for (int i = 0; i < player.roomChange.myRoom.closeRooms.Count; i++)
                {
                    if (generateGrids)
                    {
                        GetGridCorrespondingToRoom(player.roomChange.myRoom.closeRooms[i]);
                    }
                    UpdatedRoomsBuffer.Add(player.roomChange.myRoom.closeRooms[i]);
                }
                for (int i = 0; i < player.roomChange.myRoom.neighbors.Count; i++)
                {
                    if (!UpdatedRoomsBuffer.Contains(player.roomChange.myRoom.neighbors[i]))
                    {
                        if (generateGrids)
                        {
                            GetGridCorrespondingToRoom(player.roomChange.myRoom.neighbors[i]);
                        }
                        UpdatedRoomsBuffer.Add(player.roomChange.myRoom.neighbors[i]);
                    }
                }
                // Rooms present last time but missing from the new set are scheduled for cleanup.
                // MagicUtility.RunWhenTrue runs the cleanup through the CoroutineHandler
                // singleton, with RoomChangeDisabler's NothingToDisable as the condition.
                for (int i = 0; i < UpdatedRooms.Count; i++)
                {
                    if (!UpdatedRoomsBuffer.ContainsCustom(UpdatedRooms[i]))
                    {
                        // The room is copied into a local so the deferred lambda keeps this room.
                        // The list is replaced just below, so reading UpdatedRooms[i] later would
                        // give a different entry or none.
                        RoomData rd = UpdatedRooms[i];
                        MagicUtility.RunWhenTrue(SingletonMagic<CoroutineHandler>.singleton, () =>
                        {
                            RoomNotUpdatedAnymore(rd);
                        }, SingletonMagic<RoomChangeDisabler>.singleton.NothingToDisable);
                    }
                }
                
                
                // The new set replaces the old one only after the comparison above, which needs
                // both lists intact.
                UpdatedRooms.Clear();
                UpdatedRooms.AddRange(UpdatedRoomsBuffer);
                UpdatedRoomsBuffer.Clear();
            }
        }

        /// <summary>
        /// Runs later than it was scheduled, so it checks again. If the room has come back into
        /// UpdatedRooms, nothing changes. Otherwise every ArtefactProtection ground tile in the
        /// room is set back to type 0.
        /// </summary>
        private void RoomNotUpdatedAnymore(RoomData rd)
        {
            if (!UpdatedRooms.ContainsCustom(rd))
            {
                for (int i = 0; i < rd.groundTileMap.Length; i++)
                {
                    if (rd.groundTileMap[i].type == TileType.ArtefactProtection)
                    {
                        rd.groundTileMap[i].type = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the room's grid, creating, flagging and registering one when it is missing. A
        /// null or destroyed room returns null. The main thread and the worker both call this, and
        /// creation happens inside the same lock, so a room gets one record and CurrentGrids is not
        /// changed mid-lookup.
        /// </summary>
        public GridRunTime GetGridCorrespondingToRoom(RoomData room)
        {
            GridRunTime grr = null;
            lock (roomToGrid)
            {
                if (room && !roomToGrid.TryGetValue(room, out grr))
                {
                    grr = GenerateRoom(room);
                }
            }

            return grr;
        }

        #region Utility functions
        /// <summary>
        /// Smallest strictly positive value among the four orthogonal neighbours of index. With
        /// neighbour values 0, 5, 3 and -1 it returns 3. When none is positive it returns
        /// float.MaxValue.
        /// </summary>
        public float GetMinValueAround(Grid<float> grid, Vector2Int index)
        {
            float val = float.MaxValue;
            float newVal = grid.Get(index.x, index.y+1);
            if (newVal > 0 && newVal < val)
            {
                val = newVal;
            }
            newVal = grid.Get(index.x, index.y-1);
            if (newVal > 0 && newVal < val)
            {
                val = newVal;
            }
            newVal = grid.Get(index.x+1, index.y);
            if (newVal > 0 && newVal < val)
            {
                val = newVal;
            }
            newVal = grid.Get(index.x-1, index.y);
            if (newVal > 0 && newVal < val)
            {
                val = newVal;
            }
            return val;
        }
        #endregion
        #endregion
        
        /// <summary>
        /// Releases every current grid, then builds one for each non-null room in
        /// RoomHandler.roomList.
        /// </summary>
        [Obsolete]
        private void GenerateAllRooms()
        {
            // The i--,i++ step nets zero, so i stays 0. Each ReleaseGrid removes the first entry,
            // so the loop keeps releasing the first grid until the list is empty.
            for (int i = 0; i < CurrentGrids.Count; i--,i++)
            {
                ReleaseGrid(CurrentGrids[i]);
            }
            if (RoomHandler.roomList.Count > 0)
            {
                foreach (var data in RoomHandler.roomList)
                {
                    if (data == null)
                    {
                        continue;
                    }
                    GenerateRoom(data);
                }
            }
        }
        /// <summary>
        /// Assembles a record for the room from the pools and sizes it to mapSize. The working grid
        /// starts at MAX_VAL, the bonus grid at 0, the attractor grid empty, and occupation at -1.
        /// finalGrid is not initialised here; it receives values when a finished flood copies the
        /// working grid into it. The record is flagged for generation before it is registered.
        /// </summary>
        private GridRunTime GenerateRoom(RoomData room)
        {
            if (!room)
            {
                return null;
            }
            GridRunTime grr = gridRunTimeCreatorPool.GetNextAvailable();
            Grid<float> generatingGrid = gridPool.GetNextAvailable();

            generatingGrid.Init(room.mapSize.x, room.mapSize.y, MAX_VAL);
            grr.generatingGrid = generatingGrid;
            Grid<float> bonusAttraction = gridPool.GetNextAvailable();
            bonusAttraction.Init(room.mapSize.x, room.mapSize.y, 0);
            grr.bonusGrid = bonusAttraction;
            Grid<float> finalGrid = gridPool.GetNextAvailable();
            
            grr.finalGrid = finalGrid;
            Grid<Attractor> attractorGrid = gridAttractorPool.GetNextAvailable();
            attractorGrid.Init(room.mapSize.x, room.mapSize.y);
            grr.attractors = attractorGrid;
            grr.attractorCellsToCheck.Clear();
            grr.room = room;
            Grid<short> occupationGrid = gridShortPool.GetNextAvailable();
            occupationGrid.Init(room.mapSize.x, room.mapSize.y, -1);
            grr.occupationGrid = occupationGrid;
            
            Generate(grr, true);
            roomToGrid[room] = grr;
 
            return grr;
        }
        
        #region Update functions
        /// <summary>
        /// Rebuilds the room set, then flags the player's grid for regeneration. The player's room
        /// is the only entry in RoomDataToUpdate. Close rooms are only looked up here, which
        /// creates a grid if missing, because the player's flood resets and fills their working
        /// grids as well.
        /// </summary>
        private void RefreshAllNeededGrids()
        {
            GetRoomsToUpdate();
            for (int i = 0; i < RoomDataToUpdate.Count; i++)
            {
                if (EffectiveRefreshRoom(RoomDataToUpdate[i]))
                {
                    for (int j = 0; j < RoomDataToUpdate[i].closeRooms.Count; j++)
                    {
                        EffectiveRefreshRoom(RoomDataToUpdate[i].closeRooms[j], false);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the room has a grid that is not mid-generation. A grid that is still
        /// generating is left alone rather than restarted. With generate set to false, a missing
        /// grid is still created, and GenerateRoom flags a new grid anyway.
        /// </summary>
        private bool EffectiveRefreshRoom(RoomData toResresh, bool generate = true)
        {
            GridRunTime creator = GetGridCorrespondingToRoom(toResresh);
            if (creator != null && creator.generating == false)
            {
                if (generate)
                {
                    Generate(creator);
                }
                return true;
            }
            return false;
        }
        #endregion

        #region threading update
        /// <summary>
        /// Waits one second, then loops: refresh occupation, run any pending floods, and sleep a
        /// frame. Each step is wrapped on its own, so an exception in one does not stop the other
        /// or end the loop.
        /// </summary>
        private void GenerationUpdateThread()
        {
            Thread.Sleep(1000);
            while (shouldThreadExecute)
            {
                try
                {
                    UpdateOccupationGridThread();
                }
                catch (Exception e)
                {
                }
                try
                {
                    UpdateDirectionGridThread();
                }
                catch (Exception e)
                {
                    
                }
                TimeManager.SleepOneFrame(false);

            }
        }   
        /// <summary>
        /// Runs the flood for every grid whose generating flag is set. The working grids of the
        /// room and its close rooms are reset, and attractor cells are seeded with low values.
        /// Repulsive bonuses are spread over the bonus grid. The flood then expands wave by wave,
        /// keeping the lowest value per cell, and publishes the result into finalGrid.
        /// </summary>
        private void UpdateDirectionGridThread()
        {
            for (int i = 0; i < CurrentGrids.Count; i++) 
            {
                GridRunTime gridCreator;
                // CurrentGrids can gain entries through GetGridCorrespondingToRoom under this same
                // lock, so the read takes it too.
                lock (roomToGrid)
                {
                    gridCreator = CurrentGrids[i];
                }
                if (gridCreator.generating)
                {
                    // The shared player attractor list is refreshed before each flagged grid, so
                    // each flood sees current positions.
                    AttractorAndRepulsiveManager.RefreshAttractorsFromPlayerAndCloseRooms(AttractorsFromPlayerAndCloseRooms);
                    // Both this room and its close rooms go back to MAX_VAL, because seeds and
                    // flood steps write across room borders.
                    InitGeneratingGrid(gridCreator);
                    for (int j = 0; j < gridCreator.room.closeRooms.Count; j++)
                    {
                        GridRunTime closeData = GetGridCorrespondingToRoom(gridCreator.room.closeRooms[j]);
                        if (closeData != null)
                        {
                            InitGeneratingGrid(closeData);
                        }
                    }
                    Grid<Attractor> gridattractor = gridCreator.attractors;
                    lock (gridattractor)
                    {
                        gridCreator.attractors.Init(gridCreator.room.mapSize.x, gridCreator.room.mapSize.y);
                    }
                    gridCreator.repulsives.Clear();
                    
                    bool checkPlayer = false;
                    // index 0 is the player's room as set by GetRoomsToUpdate. The count check and
                    // the catch cover the list being emptied on the main thread meanwhile.
                    lock (RoomDataToUpdate)
                    {
                        try
                        {
                            if (RoomDataToUpdate.Count > 0)
                            {
                                checkPlayer = gridCreator.room == RoomDataToUpdate[0];
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // A room with no entry in allData and no player gets no seeds. Its wave list
                    // was already cleared, so the flood ends at once and publishes an all-MAX_VAL
                    // grid.
                    if (checkPlayer || AttractorAndRepulsiveManager.allData.ContainsKey(gridCreator.room))
                    {
                        
                        List<Attractor> attractors = checkPlayer ? AttractorsFromPlayerAndCloseRooms : AttractorAndRepulsiveManager.allData[gridCreator.room].attractors; 
                        ;
                        // This returns from the whole pass, so any later flagged grids wait for
                        // the next worker pass.
                        if (attractors == null) { return; }
                        lock (attractors)
                        {
                            // The player's list also holds attractors of the close rooms, and
                            // these get written into those rooms' attractor grids below, so those
                            // grids and repulsive lists are emptied first.
                            if (checkPlayer)
                            {
                                for (int j = 0; j < gridCreator.room.closeRooms.Count; j++)
                                {
                                    var gRuntime = GetGridCorrespondingToRoom(gridCreator.room.closeRooms[j]);
                                    if (gRuntime != null)
                                    {
                                        lock (gRuntime.attractors)
                                        {
                                            gRuntime.attractors.Init(gRuntime.room.mapSize.x, gRuntime.room.mapSize.y);
                                        }
                                        
                                        lock (gRuntime.repulsives)
                                        {
                                            gRuntime.repulsives.Clear();
                                        }
                                    }
                                }
                            }
                            for (int j = 0; j < attractors.Count; j++)
                            {
                                try
                                {
                                    // Reads the element once first, so an index that is gone
                                    // because the list shrank is logged and skipped instead of
                                    // aborting the loop.
                                    _ = attractors[j];
                                }
                                catch (Exception e)
                                {
                                    MagicDebug.DebugLogException(e, null);
                                    continue;
                                }
                                var attractor = attractors[j];
                                if (attractor != null)
                                {
                                    GridRunTime currentAttractorGrid =
                                        GetGridCorrespondingToRoom(attractor.relatedRoomData);
                                    if (currentAttractorGrid != null)
                                    {
                                        // Attractors on cells whose occupation value is 0, 1 or 3
                                        // are not seeded when this filter is on.
                                        if (disableAttractorInOccupationCell && currentAttractorGrid.occupationGrid is {})
                                        {
                                            short occupationVal = currentAttractorGrid.occupationGrid.Get(
                                                attractor.gridPosition.x, attractor.gridPosition.y);
                                            if (occupationVal == 0 || occupationVal == 1 || occupationVal == 3)
                                            {
                                                continue;
                                            }
                                        }
                                        // Each ground-type filter checks the tile of the
                                        // attractor's own room at its grid position.
                                        if (disableAttractorInGround && currentAttractorGrid.room.GetGroundTileAtCoords(attractor.gridPosition).type == TileType.DynamicFullWall)
                                        {
                                            continue;
                                        }
                                        if (disableAttractorInTemporaryGround && currentAttractorGrid.room.GetGroundTileAtCoords(attractor.gridPosition).type == TileType.ArtefactProtection)
                                        {
                                            continue;
                                        }
                                        if (disableAttractorInOccuped && currentAttractorGrid.room.GetGroundTileAtCoords(attractor.gridPosition).type == TileType.Occuped)
                                        {
                                            continue;
                                        }
                                        // The attractor lies in another room. Its seed value is
                                        // written into that room's working grid at its own cell.
                                        // The wave entry's index is translated into this room's
                                        // coordinates, because the flood walks in the flooded
                                        // room's coordinate space while relatedIndex keeps the
                                        // native cell.
                                        if (currentAttractorGrid != gridCreator)
                                        {
                                            // The seed starts at 1 before occupation is added: 1
                                            // on a free cell (-1), 1 + valBonusOccupedcell = 501
                                            // on an occupied cell, or MAX_VAL when the value is 3.
                                            float currentDistance = 1f;
                                            currentDistance = AddValueDependingOnOccupation(attractor, currentAttractorGrid, currentDistance);


                                            currentAttractorGrid.generatingGrid.Set(attractor.gridPosition.x,
                                                attractor.gridPosition.y, currentDistance);
                                            var cellToCheck = cellToCheckPool.GetNextAvailable();
                                            cellToCheck.index =
                                                RoomData.TranslateCoordFromOneRoomToAnother(
                                                    attractor.gridPosition.x, attractor.gridPosition.y,
                                                    currentAttractorGrid.room, gridCreator.room);
                                            cellToCheck.relatedIndex =
                                                new Vector2Int(attractor.gridPosition.x, attractor.gridPosition.y);
                                            cellToCheck.relatedAttractor = attractor;
                                            // from equals the seed's own index, so none of its
                                            // four neighbours is excluded on the first expansion.
                                            cellToCheck.from = cellToCheck.index;
                                            cellToCheck.relatedGridCreator = currentAttractorGrid;
                                            gridCreator.attractorCellsToCheck.Add(cellToCheck);
                                            try
                                            {
                                                currentAttractorGrid.attractors.Set(attractor.gridPosition.x,
                                                    attractor.gridPosition.y, attractor);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        else
                                        {
                                            // The attractor is in the flooded room itself, so
                                            // index and relatedIndex are the same cell.
                                            float currentDistance = 1f;
                                            currentDistance =
                                                AddValueDependingOnOccupation(attractor, gridCreator, currentDistance);
                                            gridCreator.generatingGrid.Set(attractor.gridPosition.x,
                                                attractor.gridPosition.y, currentDistance);
                                            var cellToCheck = cellToCheckPool.GetNextAvailable();
                                            cellToCheck.index = new Vector2Int(attractor.gridPosition.x,
                                                attractor.gridPosition.y);
                                            cellToCheck.relatedIndex = new Vector2Int(attractor.gridPosition.x,
                                                attractor.gridPosition.y);
                                            cellToCheck.relatedAttractor = attractor;
                                            cellToCheck.from = cellToCheck.index;
                                            cellToCheck.relatedGridCreator = gridCreator;
                                            gridCreator.attractorCellsToCheck.Add(cellToCheck);
                                            try
                                            {
                                                gridCreator.attractors.Set(attractor.gridPosition.x,
                                                    attractor.gridPosition.y, attractor);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }

                            gridCreator.RefreshCurrentAttractors();
                            
                            #region Repulsives
                            // Repulsives come only from this room's entry in allData. Each one's
                            // position is refreshed from its behaviour's CurrentGridPosition
                            // before its baseDistance is written to the bonus grid and it is
                            // queued as a seed.
                            bufferBonus.Clear();
                            if (useRepulsives && AttractorAndRepulsiveManager.allData.ContainsKey(gridCreator.room))
                            {
                                for (int j = 0; j < AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives.Count; j++)
                                {
                                    var repul = AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j].repulsive;

                                    repul.gridPosition.x = AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j].CurrentGridPosition.x;
                                    repul.gridPosition.y = AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j].CurrentGridPosition.y;
                                    gridCreator.repulsives.Add(AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j]);
                                    gridCreator.bonusGrid.Set(repul.gridPosition.x, repul.gridPosition.y, repul.baseDistance);
                                    
                                    var cellToCheck = cellToCheckRepulsivePool.GetNextAvailable();
                                    cellToCheck.index = new Vector2Int(repul.gridPosition.x, repul.gridPosition.y);
                                    cellToCheck.relatedIndex = new Vector2Int(repul.gridPosition.x, repul.gridPosition.y);
                                    cellToCheck.relatedRepulsive = repul;
                                    cellToCheck.from = cellToCheck.index;
                                    celltoCheckRepulseBuffer.Add(cellToCheck);
                                    
                                }
                            }
                            #endregion
                        }
                    }
                    // The repulsive spread runs before the attractor flood, because every
                    // attractor step adds the bonus grid value at its cell.
                    if (useRepulsives)
                    {
                        while (celltoCheckRepulseBuffer.Count > 0)
                        {
                            bufferBonus.Clear();
                            for (int j = 0; j < celltoCheckRepulseBuffer.Count; j++)
                            {
                                RepulsiveToCheck toCheckRepulisve = celltoCheckRepulseBuffer[j];
                                // The candidate is the current cell's bonus minus the source's
                                // perCellChange. Spreading stops once that is zero or below.
                                float possibleNextBonus = gridCreator.bonusGrid.Get(celltoCheckRepulseBuffer[j].index.x,
                                    celltoCheckRepulseBuffer[j].index.y) - toCheckRepulisve.relatedRepulsive.perCellChange;
                                if (possibleNextBonus > 0)
                                {
                                    CheckAllDirections(gridCreator, toCheckRepulisve, possibleNextBonus, true);
                                    cellToCheckRepulsivePool.PutBackAvailableSimple(
                                        celltoCheckRepulseBuffer[j]);
                                    cptYield++;
                                    if (cptYield > maxComputePerFrame)
                                    {
                                        TimeManager.SleepOneFrame(false);
                                        cptYield = 0;
                                    }
                                }
                            }

                            celltoCheckRepulseBuffer.Clear();
                            celltoCheckRepulseBuffer.AddRange(bufferBonus);
                            bufferBonus.Clear();
                        }
                    }
                    // Expands one wave at a time. Each cell's next value is its own working value
                    // plus the step cost plus its bonus value, and CheckAllDirections queues only
                    // neighbours that improve. With a seed of 1, attractivenessValue 0.5 and no
                    // bonus, neighbours get 3 and the next ring gets 5.
                    while (gridCreator.attractorCellsToCheck.Count > 0)
                    {
                        buffer.Clear();
                        for (int j = 0; j < gridCreator.attractorCellsToCheck.Count; j++)
                        {
                            try
                            {
                                CellWithAttractorToCheck toCheck =
                                    gridCreator.attractorCellsToCheck[j];
                                TileData cellTile = gridCreator.room.GetGroundTileAtCoords(
                                    gridCreator.attractorCellsToCheck[j].relatedIndex.x,
                                    gridCreator.attractorCellsToCheck[j].relatedIndex.y);
                                // The tile checked for the attractiveness bonus is the flooded
                                // room's tile at relatedIndex. It lowers the cost only on
                                // ArtefactProtection or Occuped ground.
                                float currentValBonus = 1f / (toCheck.relatedAttractor.attractivenessValue + (cellTile.type is TileType.ArtefactProtection or TileType.Occuped ? bonusAttractivenessTempOrOccupedCell : 0));
                                // The value is read from the grid that owns the cell, so a wave
                                // crossing into a close room continues from that room's numbers.
                                float possibleNextCellVal =
                                    toCheck.relatedGridCreator.generatingGrid.Get(
                                        gridCreator.attractorCellsToCheck[j].relatedIndex.x,
                                        gridCreator.attractorCellsToCheck[j].relatedIndex.y) + currentValBonus +
                                    toCheck.relatedGridCreator.bonusGrid.Get(
                                        gridCreator.attractorCellsToCheck[j].relatedIndex.x,
                                        gridCreator.attractorCellsToCheck[j].relatedIndex.y);
                                CheckAllDirections(gridCreator, toCheck, possibleNextCellVal);
                                cellToCheckPool.PutBackAvailableSimple(gridCreator.attractorCellsToCheck[j]);
                            }
                            catch (Exception e)
                            {
                                MagicDebug.DebugLogException(e, null);
                            }
                        }

                        gridCreator.attractorCellsToCheck.Clear();
                        gridCreator.attractorCellsToCheck.AddRange(buffer);
                        buffer.Clear();
                        // One budget step per wave, however many cells the wave held.
                        cptYield++;
                        if (cptYield > maxComputePerFrame)
                        {
                            TimeManager.SleepOneFrame(false);
                            cptYield = 0;
                        }
                        
                    }
                    #region Update Generation
                    // The flag is cleared before publishing, so the main thread can flag this grid
                    // again. Readers only ever see finalGrid, which keeps the previous result
                    // until these copies run.
                    gridCreator.attractorCellsToCheck.Clear();
                    gridCreator.generating = false;
                    gridCreator.generatingGrid.CopyTo(gridCreator.finalGrid);
                    
                    // Close rooms' working grids were filled by this flood, so they are published
                    // here as well.
                    for (int generationROomCloseIt = 0; generationROomCloseIt < gridCreator.room.closeRooms.Count; generationROomCloseIt++)
                    {
                        GridRunTime closeGS = GetGridCorrespondingToRoom(gridCreator.room.closeRooms[generationROomCloseIt]);
                        if (closeGS != null)
                        {
                            closeGS.generatingGrid.CopyTo(closeGS.finalGrid);
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Applies the occupation rule to a seed value: occupation 3 replaces it with MAX_VAL, any
        /// other value of 0 or more adds valBonusOccupedcell, and -1 leaves it unchanged.
        /// </summary>
        private float AddValueDependingOnOccupation(Attractor newAttractor, 
            GridRunTime currentAttractorGrid, float val)
        {
            short occupationVal = currentAttractorGrid.occupationGrid.Get(newAttractor.gridPosition.x, newAttractor.gridPosition.y);

            if (occupationVal == 3)
            {
                val = MAX_VAL;
            }   
            else if (occupationVal >= 0)
            {
                val += valBonusOccupedcell;
            }
            
            return val;
        }

        /// <summary>
        /// Resets a grid for a new flood. The working grid goes to MAX_VAL and the pending waves
        /// are dropped. The bonus grid is zeroed only when repulsives are in use.
        /// </summary>
        private void InitGeneratingGrid(GridRunTime gridCreator)
        {
            if (useRepulsives)
            {
                gridCreator.bonusGrid.Init(gridCreator.room.mapSize.x, gridCreator.room.mapSize.y, 0);
            }

            gridCreator.generatingGrid.Init(gridCreator.room.mapSize.x, gridCreator.room.mapSize.y, MAX_VAL);
            gridCreator.attractorCellsToCheck.Clear();
        }
        
        /// <summary>
        /// Refreshes occupation for every room in UpdatedRooms, which the main thread replaces by
        /// Clear and AddRange. The bounds check and the catch let the loop survive the list
        /// changing size mid-pass. Each grid is locked while it is rewritten.
        /// </summary>
        private void UpdateOccupationGridThread()
        {
            for (int i = 0; i < UpdatedRooms.Count; i++)
            {
                try
                {
                    if (UpdatedRooms.Count <= i || i < 0)
                    {
                        continue;
                    }
                    var gr = GetGridCorrespondingToRoom(UpdatedRooms[i]);
                    lock (gr.occupationGrid)
                    {
                        RefreshOccuptionGrid(gr);
                    }

                }
                catch (Exception e)
                {
                }
            }
        }
        /// <summary>
        /// Rebuilds one room's occupation grid. Cells are marked from the room's occupation
        /// behaviours, then its temporary occupations, then the neighbours' behaviours, and every
        /// unmarked cell is reset to -1. Writing first and clearing afterwards means a cell that
        /// stays occupied never passes through -1. Where marks overlap, the later one wins.
        /// </summary>
        public static void RefreshOccuptionGrid(GridRunTime gridCreator)
        {
            if (gridCreator == null || gridCreator.occupationGrid == null || !AttractorAndRepulsiveManager.allData.TryGetValue(gridCreator.room, out var rk))
            {
                return;
            }
            SingletonMagic<GridManager>.singleton.indexBuffer.Clear();
            List<GridOccupationBehavior> ocp = rk.occupation;
            for (int i = 0; i < ocp.Count; i++)
            {
                HandleOccupation(gridCreator, ocp[i]);
            }

            List<TemporaryGridOccupationManager.TemporaryGridOccupationData> tempOccup = rk.tempOccupation;
            for (int i = 0; i < tempOccup.Count; i++)
            {
                HandleOccupation(gridCreator, tempOccup[i]);
            }
            
            // We also handle the occupation data of neighbors
            for (int neighborIt = 0; neighborIt < gridCreator.room.neighbors.Count; neighborIt++)
            {
                if (AttractorAndRepulsiveManager.allData.TryGetValue(gridCreator.room.neighbors[neighborIt],
                        out var neighborRoomData))
                {
                    ocp = neighborRoomData.occupation;
                    for (int i = 0; i < ocp.Count; i++)
                    {
                        HandleOccupation(gridCreator, ocp[i]);
                    }
                }
            }

            for (int i = 0; i < gridCreator.occupationGrid.TotalSize(); i++)
            {
                if (!SingletonMagic<GridManager>.singleton.indexBuffer.Contains(i))
                {
                    gridCreator.occupationGrid.Set(i, -1);
                }
            }
        }
        /// <summary>
        /// Marks a size.x by size.y block of cells with the behaviour's OccupationType, starting at
        /// the cell under its base position. Destroyed behaviours and those whose current room is
        /// another room are ignored.
        /// </summary>
        private static void HandleOccupation(GridRunTime gridCreator, GridOccupationBehavior occup)
        {
            if (!occup || occup.roomC.myRoom != gridCreator.room)
            {
                return;
            }

            Vector2Int cellIndex = gridCreator.occupationGrid.WorldToCell(occup.GetBasePosition(), gridCreator.room);
            Vector2Int size = occup.GetSize();
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    gridCreator.occupationGrid.Set(cellIndex.x + x, cellIndex.y + y, (short)occup.OccupationType);
                    SingletonMagic<GridManager>.singleton.indexBuffer.Add(gridCreator.occupationGrid.GetIndex(cellIndex.x + x, cellIndex.y + y));
                }
            }
        }
        /// <summary>
        /// Marks the block given by a temporary occupation's own cell index and size. size is a
        /// Vector2, so fractional sizes round up: a width of 1.5 marks columns 0 and 1.
        /// </summary>
        private static void HandleOccupation(GridRunTime gridCreator, TemporaryGridOccupationManager.TemporaryGridOccupationData occup)
        {
            if (occup == null || occup.room != gridCreator.room)
            {
                return;
            }
            Vector2Int cellIndex = occup.cellIndex;
            Vector2 size = occup.size;
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    gridCreator.occupationGrid.Set(cellIndex.x + x, cellIndex.y + y, (short)occup.occupationType);
                    SingletonMagic<GridManager>.singleton.indexBuffer.Add(gridCreator.occupationGrid.GetIndex(cellIndex.x + x, cellIndex.y + y));
                }
            }
        }
        #endregion
        
        #region Couroutine thread
        /// <summary>
        /// Coroutine form of the worker loop. It alternates the occupation refresh and the floods
        /// with no exit condition, stopping only when the coroutine itself stops.
        /// </summary>
        [Obsolete]
        private System.Collections.IEnumerator GenerationUpdate()
        {
            while (true)
            {
                yield return UpdateOccupationGrid();

                yield return UpdateDirectionGrid();
            }
        }
        /// <summary>
        /// Refreshes occupation for the player's room and each of its close rooms, then yields
        /// once.
        /// </summary>
        [Obsolete]
        private System.Collections.IEnumerator UpdateOccupationGrid()
        {
            for (int i = 0; i < RoomDataToUpdate.Count; i++)
            {
                if (RoomDataToUpdate.Count > i && i >= 0)
                {
                    GridRunTime gridCreator = GetGridCorrespondingToRoom(RoomDataToUpdate[i]);
                    RefreshOccuptionGrid(gridCreator);
                    for (int j = 0; j < gridCreator.room.closeRooms.Count; j++)
                    {
                        RefreshOccuptionGrid(GetGridCorrespondingToRoom(gridCreator.room.closeRooms[j]));
                    }
                }
            }


            yield return null;
        }
        /// <summary>
        /// Coroutine form of the flood, with different seeding. An attractor is seeded only on a
        /// cell whose occupation value is below zero, or when there is no occupation grid. Its seed
        /// is 1 / attractivenessValue, no tile filters apply, and the step cost has no tile bonus.
        /// With attractivenessValue 0.5, the seed is 2 and each step adds 2.
        /// </summary>
        [Obsolete]
        private System.Collections.IEnumerator UpdateDirectionGrid()
        {
            for (int i = 0; i < CurrentGrids.Count; i++) 
            {
                GridRunTime gridCreator = CurrentGrids[i];
                if (gridCreator.generating)
                {
                    AttractorAndRepulsiveManager.RefreshAttractorsFromPlayerAndCloseRooms(AttractorsFromPlayerAndCloseRooms);
                    InitGeneratingGrid(gridCreator);
                    for (int j = 0; j < gridCreator.room.closeRooms.Count; j++)
                    {
                        GridRunTime closeData = GetGridCorrespondingToRoom(gridCreator.room.closeRooms[j]);
                        if (closeData != null)
                        {
                            InitGeneratingGrid(closeData);
                        }
                    }
                    Grid<Attractor> gridattractor = gridCreator.attractors;
                    lock (gridattractor)
                    {
                        gridCreator.attractors.Init(gridCreator.room.mapSize.x, gridCreator.room.mapSize.y);
                    }
                    gridCreator.repulsives.Clear();
                    
                    // Read without a lock, since this runs on the main thread alongside
                    // GetRoomsToUpdate.
                    bool checkPlayer = RoomDataToUpdate.Count > 0 && gridCreator.room == RoomDataToUpdate[0];
                    if (checkPlayer || AttractorAndRepulsiveManager.allData.ContainsKey(gridCreator.room))
                    {
                        
                        List<Attractor> attractors = checkPlayer ? AttractorsFromPlayerAndCloseRooms : AttractorAndRepulsiveManager.allData[gridCreator.room].attractors; 
                        ;
                        // yield break ends the whole pass, so later flagged grids wait for the
                        // next loop.
                        if (attractors == null) { yield break; }
                        lock (attractors)
                        {
                            if (checkPlayer)
                            {
                                for (int j = 0; j < gridCreator.room.closeRooms.Count; j++)
                                {
                                    var gRuntime = GetGridCorrespondingToRoom(gridCreator.room.closeRooms[j]);
                                    if (gRuntime != null)
                                    {
                                        lock (gRuntime.attractors)
                                        {
                                            gRuntime.attractors.Init(gRuntime.room.mapSize.x, gRuntime.room.mapSize.y);
                                        }
                                        
                                        gRuntime.repulsives.Clear();
                                    }
                                }
                            }
                            for (int j = 0; j < attractors.Count; j++)
                            {
                                try
                                {
                                    _ = attractors[j];
                                }
                                catch (Exception e)
                                {
                                    MagicDebug.DebugLogException(e, null);
                                    continue;
                                }
                                var attractor = attractors[j];
                                if (attractor != null)
                                {
                                    GridRunTime currentAttractorGrid =
                                        GetGridCorrespondingToRoom(attractor.relatedRoomData);
                                    if (currentAttractorGrid != null)
                                    {
                                        if (currentAttractorGrid.occupationGrid == null || currentAttractorGrid.occupationGrid.Get(
                                                attractor.gridPosition.x, attractor.gridPosition.y) < 0)
                                        {
                                            if (currentAttractorGrid != gridCreator)
                                            {
                                                currentAttractorGrid.generatingGrid.Set(attractor.gridPosition.x,
                                                    attractor.gridPosition.y, 1f / attractor.attractivenessValue);
                                                var cellToCheck = cellToCheckPool.GetNextAvailable();
                                                cellToCheck.index =
                                                    RoomData.TranslateCoordFromOneRoomToAnother(
                                                        attractor.gridPosition.x, attractor.gridPosition.y,
                                                        currentAttractorGrid.room, gridCreator.room);
                                                cellToCheck.relatedIndex =
                                                    new Vector2Int(attractor.gridPosition.x, attractor.gridPosition.y);
                                                cellToCheck.relatedAttractor = attractor;
                                                cellToCheck.from = cellToCheck.index;
                                                cellToCheck.relatedGridCreator = currentAttractorGrid;
                                                gridCreator.attractorCellsToCheck.Add(cellToCheck);
                                                gridattractor = gridCreator.attractors;
                                                lock (gridattractor)
                                                {
                                                    currentAttractorGrid.attractors.Set(attractor.gridPosition.x,
                                                        attractor.gridPosition.y, attractor);
                                                }
                                            }
                                            else
                                            {
                                                gridCreator.generatingGrid.Set(attractor.gridPosition.x,
                                                    attractor.gridPosition.y, 1f / attractor.attractivenessValue);
                                                var cellToCheck = cellToCheckPool.GetNextAvailable();
                                                cellToCheck.index = new Vector2Int(attractor.gridPosition.x,
                                                    attractor.gridPosition.y);
                                                cellToCheck.relatedIndex = new Vector2Int(attractor.gridPosition.x,
                                                    attractor.gridPosition.y);
                                                cellToCheck.relatedAttractor = attractor;
                                                cellToCheck.from = cellToCheck.index;
                                                cellToCheck.relatedGridCreator = gridCreator;
                                                gridCreator.attractorCellsToCheck.Add(cellToCheck);
                                                gridattractor = gridCreator.attractors;
                                                lock (gridattractor)
                                                {
                                                    gridCreator.attractors.Set(attractor.gridPosition.x,
                                                        attractor.gridPosition.y, attractor);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            gridCreator.RefreshCurrentAttractors();
                            
                            #region Repulsives
                            bufferBonus.Clear();
                            if (useRepulsives && AttractorAndRepulsiveManager.allData.ContainsKey(gridCreator.room))
                            {
                                for (int j = 0; j < AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives.Count; j++)
                                {
                                    var repul = AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j].repulsive;

                                    repul.gridPosition.x = AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j].CurrentGridPosition.x;
                                    repul.gridPosition.y = AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j].CurrentGridPosition.y;
                                    gridCreator.repulsives.Add(AttractorAndRepulsiveManager.allData[gridCreator.room].repulsives[j]);
                                    gridCreator.bonusGrid.Set(repul.gridPosition.x, repul.gridPosition.y, repul.baseDistance);
                                    
                                    var cellToCheck = cellToCheckRepulsivePool.GetNextAvailable();
                                    cellToCheck.index = new Vector2Int(repul.gridPosition.x, repul.gridPosition.y);
                                    cellToCheck.relatedIndex = new Vector2Int(repul.gridPosition.x, repul.gridPosition.y);
                                    cellToCheck.relatedRepulsive = repul;
                                    cellToCheck.from = cellToCheck.index;
                                    celltoCheckRepulseBuffer.Add(cellToCheck);
                                    
                                }
                            }
                            #endregion
                        }


                        #region Repulsives
                        // The spreading work is inside the branch taken only for the player's grid
                        // or a room listed in allData. It yields to the next frame once the budget
                        // is used.
                        if (useRepulsives)
                        {
                            while (celltoCheckRepulseBuffer.Count > 0)
                            {
                                bufferBonus.Clear();
                                for (int j = 0; j < celltoCheckRepulseBuffer.Count; j++)
                                {
                                    RepulsiveToCheck toCheckRepulisve = celltoCheckRepulseBuffer[j];
                                    float possibleNextBonus = gridCreator.bonusGrid.Get(celltoCheckRepulseBuffer[j].index.x,
                                        celltoCheckRepulseBuffer[j].index.y) - toCheckRepulisve.relatedRepulsive.perCellChange;
                                    if (possibleNextBonus > 0)
                                    {
                                        CheckAllDirections(gridCreator, toCheckRepulisve, possibleNextBonus, true);
                                        cellToCheckRepulsivePool.PutBackAvailableSimple(
                                            celltoCheckRepulseBuffer[j]);
                                        cptYield++;
                                        if (cptYield > maxComputePerFrame)
                                        {
                                            yield return null;
                                            cptYield = 0;
                                        }
                                    }
                                }

                                celltoCheckRepulseBuffer.Clear();
                                celltoCheckRepulseBuffer.AddRange(bufferBonus);
                                bufferBonus.Clear();
                            }
                        }
                        #endregion
                        // Same wave expansion as the threaded flood. The step cost is 1 /
                        // attractivenessValue plus the cell's bonus value.
                        while (gridCreator.attractorCellsToCheck.Count > 0)
                        {
                            buffer.Clear();
                            for (int j = 0; j < gridCreator.attractorCellsToCheck.Count; j++)
                            {
                                try
                                {
                                    CellWithAttractorToCheck toCheck =
                                        gridCreator.attractorCellsToCheck[j];
                                    float possibleNextCellVal =
                                        toCheck.relatedGridCreator.generatingGrid.Get(
                                            gridCreator.attractorCellsToCheck[j].relatedIndex.x,
                                            gridCreator.attractorCellsToCheck[j].relatedIndex.y) + 1f /
                                        toCheck.relatedAttractor.attractivenessValue +
                                        toCheck.relatedGridCreator.bonusGrid.Get(
                                            gridCreator.attractorCellsToCheck[j].relatedIndex.x,
                                            gridCreator.attractorCellsToCheck[j].relatedIndex.y);
                                    CheckAllDirections(gridCreator, toCheck, possibleNextCellVal);
                                    cellToCheckPool.PutBackAvailableSimple(gridCreator.attractorCellsToCheck[j]);
                                }
                                catch (Exception e)
                                {
                                    MagicDebug.DebugLogException(e, null);
                                }
                            }

                            gridCreator.attractorCellsToCheck.Clear();
                            gridCreator.attractorCellsToCheck.AddRange(buffer);
                            buffer.Clear();
                            cptYield++;
                            if (cptYield > maxComputePerFrame)
                            {
                                yield return null;
                                cptYield = 0;
                            }
                            
                        }
                        #region Update Generation
                        gridCreator.attractorCellsToCheck.Clear();
                        gridCreator.generating = false;
                        gridCreator.generatingGrid.CopyTo(gridCreator.finalGrid);
                        
                        for (int generationROomCloseIt = 0; generationROomCloseIt < gridCreator.room.closeRooms.Count; generationROomCloseIt++)
                        {
                            GridRunTime closeGS = GetGridCorrespondingToRoom(gridCreator.room.closeRooms[generationROomCloseIt]);
                            if (closeGS != null)
                            {
                                closeGS.generatingGrid.CopyTo(closeGS.finalGrid);
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        #region Couroutine thread Sub functions
        #region Directions
        /// <summary>
        /// Tries the cell above, below, left and right of toCheck.index, in that order, all with
        /// the same candidate value.
        /// </summary>
        private void CheckAllDirections(GridRunTime gridCreator, CellToCheckAbstract toCheck, float possibleNextCellVal, bool repulsive=false)
        {
            Vector2Int index = toCheck.index;
            index.y += 1;
            CheckThisCell(gridCreator, toCheck, possibleNextCellVal, index, repulsive);
            index = toCheck.index;
            index.y -= 1;
            CheckThisCell(gridCreator, toCheck, possibleNextCellVal, index, repulsive);
            index = toCheck.index;
            index.x -= 1;
            CheckThisCell(gridCreator, toCheck, possibleNextCellVal, index, repulsive);
            index = toCheck.index;
            index.x += 1;
            CheckThisCell(gridCreator, toCheck, possibleNextCellVal, index, repulsive);
            
        }
        #endregion
        /// <summary>
        /// Only flags the grid; the worker or coroutine does the work on its next pass. With add
        /// set, the record also joins CurrentGrids so it gets scanned.
        /// </summary>
        private void Generate(GridRunTime gridCreator, bool add = false)
        {
            gridCreator.generating = true;
            if (add)
            {
                CurrentGrids.Add(gridCreator);
            }
        }

        /// <summary>
        /// Returns the record and all its grids to their pools, then drops the room mapping and the
        /// list entry. Nothing may use the record afterwards, since the pools can hand it out
        /// again.
        /// </summary>
        private void ReleaseGrid(GridRunTime gridCreator)
        {
            Grid<Attractor> gridattractor = gridCreator.attractors;
            lock (gridattractor)
            {
                gridAttractorPool.PutBackAvailable(gridCreator.attractors);
            }
            gridPool.PutBackAvailable(gridCreator.generatingGrid);
            gridPool.PutBackAvailable(gridCreator.bonusGrid);
            gridPool.PutBackAvailable(gridCreator.finalGrid);
            gridShortPool.PutBackAvailable(gridCreator.occupationGrid);
            gridRunTimeCreatorPool.PutBackAvailable(gridCreator);
            roomToGrid.Remove(gridCreator.room);
            CurrentGrids.Remove(gridCreator);
        }

        /// <summary>
        /// Offers a candidate value to one neighbour. newIndex is resolved, even beyond the flooded
        /// room's edge, to a tile, its room and that room's local cell. Only the flooded room and
        /// its close rooms are entered. Walls get MAX_VAL and are not expanded. Otherwise the
        /// occupation and tile adjustments apply, and the cell is updated and queued when the new
        /// value is better.
        /// </summary>
        private void CheckThisCell(GridRunTime gridCreator, CellToCheckAbstract toCheck, float possibleNextCellVal, Vector2Int newIndex, bool repulsive = false)
        {
            // Skips the cell this entry came from, so a wave does not step straight back to its
            // parent.
            if (toCheck.from == newIndex) { return; }
            RoomData room = null;
            Vector2Int gridIndex = default;
            TileData td = gridCreator.room.GetGroundTileAtCoords(newIndex.x, newIndex.y, out room, out gridIndex.x, out gridIndex.y, true);

            if (td != null)
            {
                if (room == gridCreator.room || gridCreator.room.closeRooms.Contains(room))
                {
                    if (room == null)
                    {
                        return;
                    }
                    GridRunTime gridR = GetGridCorrespondingToRoom(room);
                    if (gridR == null || gridR.occupationGrid == null)
                    {
                        return;
                    }
                    TileType tileTypeToCheck = td.type;
                    if (tileTypeToCheck != TileType.DynamicFullWall)
                    {
                        float cellToFillDefaultVal =
                            repulsive ? gridR.bonusGrid.Get(gridIndex.x, gridIndex.y) : gridR.generatingGrid.Get(gridIndex.x, gridIndex.y);
                        short occupationVal = gridR.occupationGrid.Get(gridIndex.x, gridIndex.y);
                        // Occupation 3 sets the candidate to MAX_VAL. A cell already at MAX_VAL is
                        // not above that, so such a cell is only written when it still holds 0.
                        if (occupationVal == 3)
                        {
                            possibleNextCellVal = MAX_VAL;
                        }   
                        else
                        {
                            if (occupationVal >= 0)
                            {
                                if (possibleNextCellVal < valBonusOccupedcell)
                                {
                                    possibleNextCellVal += valBonusOccupedcell;
                                }
                            }
                            if (tileTypeToCheck is TileType.ArtefactProtection or TileType.Occuped)
                            {
                                possibleNextCellVal += valBonusTemporaryGround;
                                possibleNextCellVal = Mathf.Clamp(possibleNextCellVal, 1.01f, MAX_VAL);
                            }
                        }
                        // Zero counts as untouched, which is what a bonus cell holds after reset.
                        // Otherwise only a strictly smaller value replaces the stored one, for the
                        // bonus grid as well as the working grid.
                        if (cellToFillDefaultVal == 0 || cellToFillDefaultVal > possibleNextCellVal )
                        {
                            if (repulsive)
                            {
                                gridR.bonusGrid.Set(gridIndex.x, gridIndex.y, possibleNextCellVal);
                                RepulsiveToCheck newCell = cellToCheckRepulsivePool.GetNextAvailable(); 
                                newCell.index = newIndex;
                                newCell.relatedIndex = new Vector2Int(gridIndex.x, gridIndex.y);
                                newCell.from = toCheck.index;
                                newCell.relatedGridCreator = gridR;
                                // The new entry carries the same source, so later steps keep using
                                // that repulsive's perCellChange or that attractor's
                                // attractiveness.
                                newCell.relatedRepulsive = (toCheck as RepulsiveToCheck).relatedRepulsive;
                                bufferBonus.Add(newCell);
                            }
                            else
                            {
                                gridR.generatingGrid.Set(gridIndex.x, gridIndex.y, possibleNextCellVal);
                                CellWithAttractorToCheck newCell = cellToCheckPool.GetNextAvailable(); 
                                newCell.index = newIndex;
                                newCell.relatedIndex = new Vector2Int(gridIndex.x, gridIndex.y);
                                newCell.relatedAttractor = (toCheck as CellWithAttractorToCheck).relatedAttractor;
                                newCell.from = toCheck.index;
                                newCell.relatedGridCreator = gridR; 
                                buffer.Add(newCell);
                            }
                        }
                    }
                    else
                    {
                        // A wall cell is pinned at MAX_VAL in the working grid even during the
                        // repulsive spread.
                        gridR.generatingGrid.Set(gridIndex.x, gridIndex.y, MAX_VAL); 
                    }
                }

            }
        }
        #endregion


        #endregion

        #region Static utility functions

        /// <summary>
        /// Picks a unit step toward the lowest published neighbour value, reading through
        /// GetGridVal so edge cells can look into close rooms. The search starts from the current
        /// cell's value, or MAX_VAL with excludeUp. Down and up must be strictly lower. Left and
        /// right may tie, and then win if the best so far lies higher or the tile below them is a
        /// wall, protection, destructible or occupied tile. With up at 5 and left at 5, left is
        /// chosen. doNothing leaves only the downward move.
        /// </summary>
        public static void ComputeBestDirection(GridRunTime gridR, RoomData room, int x, int y, out Vector2Int dir, bool excludeUp = false, bool isCurrentlyOnGroundCell = false, bool doNothing = false, bool fromThread = false)
        {
            // -128 means the cell lies outside this room and every close room. In that case the
            // direction is zero.
            if (GetGridVal(x, y, gridR) != -128)
            {
                float minim = excludeUp ? MAX_VAL : GetGridVal(x, y, gridR);
                Vector2Int bestCell = new Vector2Int(x, y);
                Vector2Int newCell = new Vector2Int(x, y);
                float tempVal = 0f;
                
                newCell.y -= 1;
                // Bottom cell
                tempVal = GetGridVal(newCell.x, newCell.y, gridR);
                if (tempVal != -128 && tempVal < minim && tempVal < MAX_VAL)
                {
                    minim = tempVal;
                    bestCell = newCell;
                }
                
                newCell = new Vector2Int(x, y);
                // Up cell
                if (!excludeUp)
                {
                    newCell.y += 1;
                    tempVal = GetGridVal(newCell.x, newCell.y, gridR);
                    if (tempVal != -128 && tempVal < minim && !doNothing && tempVal < MAX_VAL)
                    {
                        minim = tempVal;
                        bestCell = newCell;
                    }
                }
                
                
                
                // left cell
                newCell = new Vector2Int(x, y);
                newCell.x -= 1;
                tempVal = GetGridVal(newCell.x, newCell.y, gridR);
                if (tempVal != -128 && tempVal <= minim && !doNothing && tempVal < MAX_VAL)
                {
                    if (minim == tempVal)
                    {
                        if (bestCell.y > newCell.y || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.DynamicFullWall || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.ArtefactProtection || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.Destructible || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.Occuped)
                        {
                            minim = tempVal;
                            bestCell = newCell;
                        }
                    }
                    else
                    {
                        minim = tempVal;
                        bestCell = newCell;
                    }
                }
                
                // right
                newCell = new Vector2Int(x, y);
                newCell.x += 1;
                tempVal = GetGridVal(newCell.x, newCell.y, gridR);

                if (tempVal != -128 && tempVal <= minim && !doNothing && tempVal < MAX_VAL)
                {
                    if (minim == tempVal)
                    {
                        if (bestCell.y > newCell.y || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.DynamicFullWall || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.ArtefactProtection || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.Destructible || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.Occuped)
                        {
                            minim = tempVal;
                            bestCell = newCell;
                        }
                    }
                    else
                    {
                        minim = tempVal;
                        bestCell = newCell;
                    }
                }

                if (!excludeUp && GetGridVal(x, y, gridR) < minim && !isCurrentlyOnGroundCell)
                {
                    bestCell.x = x;
                    bestCell.y = y;
                }
                
                
                // The direction is the sign of each axis of the world-space offset to the chosen
                // cell. A best cell to the left gives (-1, 0), and staying put gives zero.
                // fromThread selects the coordinates passed to CellToWorld as
                // useRealWorldCoordinates.
                var currentPos = room.CellToWorld(x, y, useRealWorldCoordinates: fromThread);
                Vector2 newPos = room.CellToWorld(bestCell.x, bestCell.y, useRealWorldCoordinates: fromThread) - currentPos;

                dir = new Vector2Int(newPos.x == 0 ? 0 : (int)Mathf.Sign(newPos.x), newPos.y == 0 ? 0 : (int)Mathf.Sign(newPos.y));
            }
            else
            {
                dir = Vector2Int.zero;
            }
        }
        /// <summary>
        /// True only when the cell and all four orthogonal neighbours have an occupation value of 0
        /// or more, that is, were marked at the last occupation refresh.
        /// </summary>
        public static bool SurroundedByOccuped(GridRunTime gridR, RoomData room, int x, int y)
        {
            return gridR.occupationGrid.Get(x,y) >= 0 && gridR.occupationGrid.Get(x+1,y) >= 0 && 
                   gridR.occupationGrid.Get(x-1,y) >= 0 && gridR.occupationGrid.Get(x,y+1) >= 0 
                && gridR.occupationGrid.Get(x,y-1) >= 0;
        }
        /// <summary>
        /// Chooses only between the left and right neighbours. The search starts at 999, the same
        /// as MAX_VAL, so any side below MAX_VAL qualifies. On a tie with left, right wins only
        /// when the tile below it is a wall, protection, destructible or occupied tile. With left
        /// 4, right 4 and a wall under the right cell, the result is (1, 0). When neither side
        /// qualifies, the offset is zero and so is the direction.
        /// </summary>
        public static void ComputeBestLeftOrRightDirection(GridRunTime gridR, RoomData room, int x, int y, out Vector2Int dir)
        {
            if (GetGridVal(x, y, gridR) != -128)
            {
                float minim = 999f;
                Vector2Int bestCell = new Vector2Int(x, y);
                Vector2Int newCell = new Vector2Int(x, y);

                // left cell
                newCell = new Vector2Int(x, y);
                newCell.x -= 1;
                var tempVal = GetGridVal(newCell.x, newCell.y, gridR);
                if (tempVal != -128 && tempVal < minim && tempVal < MAX_VAL)
                {
                    minim = tempVal;
                    bestCell = newCell;
                }
                
                // right
                newCell = new Vector2Int(x, y);
                newCell.x += 1;
                tempVal = GetGridVal(newCell.x, newCell.y, gridR);

                if (tempVal != -128 && tempVal <= minim && tempVal < MAX_VAL)
                {
                    if (minim == tempVal)
                    {
                        if (bestCell.y > newCell.y || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.DynamicFullWall || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.ArtefactProtection || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.Destructible || room.GetGroundTileAtCoords(newCell.x, newCell.y-1).type == TileType.Occuped)
                        {
                            minim = tempVal;
                            bestCell = newCell;
                        }
                    }
                    else
                    {
                        minim = tempVal;
                        bestCell = newCell;
                    }
                }
                
                var currentPos = room.CellToWorld(x, y, useRealWorldCoordinates: true);
                Vector2 newPos = room.CellToWorld(bestCell.x, bestCell.y, useRealWorldCoordinates: true) - currentPos;

                dir = new Vector2Int(newPos.x == 0 ? 0 : (int)Mathf.Sign(newPos.x), newPos.y == 0 ? 0 : (int)Mathf.Sign(newPos.y));
            }
            else
            {
                dir = Vector2Int.zero;
            }
        }
        /// <summary>
        /// Reads a published value. A cell inside this room comes from finalGrid. A cell beyond the
        /// edge is mapped into a close room and read from that room's finalGrid, which creates that
        /// room's grid if it has none yet. -128 marks a cell that belongs to no close room.
        /// </summary>
        public static float GetGridVal(int x, int y, GridRunTime gridR)
        {
             if (x < 0 || y < 0 || x >= gridR.finalGrid.SizeX || y >= gridR.finalGrid.SizeY)
            {
                RoomData room = null;
                if (gridR.room.HasCloseRoomInThisCoord(x, y, out room, out int _X, out int _Y, true))
                {
                    var gRuntimeClose = SingletonMagic<GridManager>.singleton.GetGridCorrespondingToRoom(room);
                    if (gRuntimeClose != null)
                    {
                        return gRuntimeClose.finalGrid.Get(_X, _Y);
                    }
                    else
                    {
                        return -128;
                    }
                }
                else
                {
                    return -128;
                }
            }
            else
            {
                return gridR.finalGrid.Get(x, y);
            }
        } 
        #endregion

        #region Class utility

        /// <summary>
        /// Same as GetGridCorrespondingToRoom, so asking for a room's grid also creates it when
        /// missing.
        /// </summary>
        public GridRunTime GetCurrentGrid(RoomData from)
        {
            return GetGridCorrespondingToRoom(from);
        }


        /// <summary>
        /// Map from room to its record, and the lock object shared by both threads for lookup and
        /// creation.
        /// </summary>
        private Dictionary<RoomData, GridRunTime> roomToGrid = new Dictionary<RoomData, GridRunTime>();
        /// <summary>
        /// A room counts as updated if it is in UpdatedRooms. Otherwise it counts when the player's
        /// position lies within LevelManager's closeDistance plus the larger side of the player's
        /// room from the room's rectangle. With closeDistance 10 and a 20 by 12 player room, the
        /// limit is 30. Any exception along the way leaves the result false.
        /// </summary>
        public  bool                              RoomIsUpdated(RoomData from)
        {
            if (!from)
            {
                return false;
            }
            bool isInUpdatedRoom = UpdatedRooms.ContainsCustom(from);
            if (!isInUpdatedRoom)
            {
                try
                {
                    if (from.CachedTrans)
                    {
                        var player = PlayerSpawner.GetFirstPlayer();
                        if (player)
                        {
                            float addToBougePourDebile = 0;
                            if (player.roomChange.myRoom)
                            {
                                addToBougePourDebile += Mathf.Max(player.roomChange.myRoom.mapSize.x, player.roomChange.myRoom.mapSize.y);
                            }
                            isInUpdatedRoom = MagicGeometry.DistancePointToRectangle(player.movementHandler.GetPosition(), from.CachedTrans.position, from.mapSize) <= LevelManager.singleton.closeDistance + addToBougePourDebile;
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
            return isInUpdatedRoom;
        }

        /// <summary>
        /// index is the cell in the flooded grid's coordinate space and may lie outside that room.
        /// relatedIndex is the same cell in relatedGridCreator's own room. from is the parent cell,
        /// which CheckThisCell never steps back to.
        /// </summary>
        public class CellToCheckAbstract
        {
            public Vector2Int index;
            public Vector2Int relatedIndex;
            public GridRunTime  relatedGridCreator;
            public Vector2Int from;
        }
        public class CellWithAttractorToCheck : CellToCheckAbstract
        {
            public Attractor    relatedAttractor;
        }
        public class RepulsiveToCheck : CellToCheckAbstract
        {
            public Repulsive relatedRepulsive;
        }
        
        /// <summary>
        /// Everything kept for one room. generatingGrid is filled during a flood, bonusGrid holds
        /// repulsive costs, and finalGrid holds the last finished result. occupationGrid holds
        /// marks, with -1 for free cells, and attractors holds the seeded attractors by cell.
        /// generating is set by Generate and cleared when the flood publishes.
        /// </summary>
        public class GridRunTime
        {
            public Grid<float>             generatingGrid;
            public Grid<float>             bonusGrid;
            public Grid<float>             finalGrid;
            public Grid<short> occupationGrid;
            public Grid<Attractor>         attractors;
            public RoomData                         room;
            public List<RepulsiveBehavior>         repulsives = new();
            public List<CellWithAttractorToCheck>       attractorCellsToCheck = new();
            
            
            internal    bool             generating;

            /// <summary>
            /// True when the attractor grid holds an attractor at the cell. Any exception from the
            /// lookup gives false. The grid is emptied at the start of every flood, so the result
            /// can briefly be false while the room regenerates.
            /// </summary>
            public bool ContainsAttractorAtCell(Vector2Int cell)
            {
                try
                {
                    if (attractors.Get(cell.x, cell.y) != null)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
                return false;
            }

            #region Current attractors handling
            
            internal void RefreshCurrentAttractors()
            {
            }
            #endregion
        }
        #endregion

        #region Debug functions
        
        public enum DebugType {showTiles, showNumbers, showOccupation, showCoordinates, showDirection, showSpace}
        public DebugType debugType;
        public bool showAttractors;
        #endregion
    }
}
