/*
 * Keeps a per-room registry of attractors, repulsive behaviours, grid occupants and temporary
 * occupation entries, keyed by the RoomData each one falls in. The Register overloads find the
 * room, from a world position or given directly for temporary entries, then either append to that
 * room's existing PerRoomData or take one from a pool and clear its four lists before use.
 * RecomputeRoomsOfAttractorsRepulsives drains every room's lists into static buffers, pools the
 * PerRoomData objects, empties the dictionary and registers everything again, so items that moved
 * end up under their new room. The UnRegister overloads scan every room, and
 * RefreshAttractorsFromPlayerAndCloseRooms gathers the attractors of the rooms GridManager wants
 * updated plus their close rooms. Dictionary access is wrapped in locks on allData, and some paths
 * also lock individual per-room lists.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.NanoSystem
{
    public static class AttractorAndRepulsiveManager
    {
        /// <summary>
        /// Holds one entry per room that has had an item registered since the last reset or
        /// recompute. Entries are created lazily by Register and removed only by ResetAll or the
        /// recompute pass, so a room whose lists are emptied by UnRegister keeps its entry.
        /// </summary>
        public static Dictionary<RoomData, PerRoomData> allData = new Dictionary<RoomData, PerRoomData>();

        /// <summary>
        /// Instances are pooled and reused, so every creation path in Register clears all four
        /// lists before adding. This stops a recycled object from carrying over items that belonged
        /// to a previous room.
        /// </summary>
        public class PerRoomData
        {
            public List<GridManager.Attractor> attractors = new List<GridManager.Attractor>();
            public List<RepulsiveBehavior> repulsives = new List<RepulsiveBehavior>();
            public List<GridOccupationBehavior> occupation = new List<GridOccupationBehavior>();
            public List<TemporaryGridOccupationManager.TemporaryGridOccupationData> tempOccupation = new List<TemporaryGridOccupationManager.TemporaryGridOccupationData>();
        }

        /// <summary>
        /// Recycles the PerRoomData instances handed back by ResetAll and the recompute pass.
        /// </summary>
        static ClassPool<PerRoomData> perRoomDataPool = new ClassPool<PerRoomData>(3, false);

        /// <summary>
        /// Returns every PerRoomData to the pool and empties the dictionary and the four rebuild
        /// buffers. It then clears the temporary occupation manager if one exists; the early return
        /// only skips that last step.
        /// </summary>
        internal static void ResetAll()
        {
            lock (allData)
            {
                foreach (var item in allData.Values)
                {
                    perRoomDataPool.PutBackAvailable(item);
                }
                allData.Clear();
                aBuffer.Clear();
                rBuffer.Clear();
                oBuffer.Clear();
                toBuffer.Clear();
                if (SingletonMagic<TemporaryGridOccupationManager>.singleton == null)
                    return;
                SingletonMagic<TemporaryGridOccupationManager>.singleton.Clear();
            }
           
        }

        /// <summary>
        /// These static scratch lists are filled only by RecomputeRoomsOfAttractorsRepulsives. They
        /// hold the old contents while the dictionary is rebuilt and are cleared at the end so no
        /// references linger between passes.
        /// </summary>
        static List<GridManager.Attractor> aBuffer = new List<GridManager.Attractor>();
        static List<RepulsiveBehavior> rBuffer = new List<RepulsiveBehavior>();
        static List<GridOccupationBehavior> oBuffer = new List<GridOccupationBehavior>();
        static List<TemporaryGridOccupationManager.TemporaryGridOccupationData> toBuffer = new();
        /// <summary>
        /// Rebuilds the registry from scratch. Items are copied out first because Register writes
        /// into allData, which is cleared in between. Example: an attractor filed under room A
        /// whose related object has moved into room B is copied into aBuffer, A's data is pooled,
        /// and Register then files it under B with a recomputed gridPosition.
        /// </summary>
        internal static void RecomputeRoomsOfAttractorsRepulsives()
        {
            foreach (var d in allData.Values)
            {
                aBuffer.AddRange((d.attractors));
                rBuffer.AddRange((d.repulsives));
                oBuffer.AddRange((d.occupation));
                toBuffer.AddRange((d.tempOccupation));
                perRoomDataPool.PutBackAvailable(d);
            }
            lock (allData)
            {
                allData.Clear();
            }

            for (int i = 0; i < aBuffer.Count; i++)
            {
                if (aBuffer[i] == null)
                    continue;

                // An attractor whose related object is gone or inactive is not re-registered, so
                // it drops out of every room. Its feedback instance, if any, is released back to
                // PoolManager and the reference is cleared.
                if (aBuffer[i].attractorRelated != null && aBuffer[i].attractorRelated.gameObject.activeInHierarchy)
                {
                    // The position is the related object's position plus offsetPosition. Null
                    // feedback means no new feedback is spawned, while one that is already
                    // attached is kept.
                    Register(aBuffer[i], aBuffer[i].attractorRelated.transform.position + (Vector3)aBuffer[i].offsetPosition, null);
                }
                else if (aBuffer[i].feedbackPooledComp)
                {
                    PoolManager.Release(aBuffer[i].feedbackPooledComp,false, true);
                    aBuffer[i].feedbackPooledComp = null;
                }
            }

            for (int i = 0; i < rBuffer.Count; i++)
            {
                // Repulsives are re-registered only if their object still exists and is active in
                // the hierarchy. Others are simply left out.
                if (rBuffer[i] && rBuffer[i].gameObject.activeInHierarchy)
                    Register(rBuffer[i]);
            }

            // Destroyed occupants are filtered out first, and the filtered list then stands in for
            // oBuffer.
            oBuffer = MagicUtility.RemoveNull(oBuffer);
            for (int i = 0; i < oBuffer.Count; i++)
            {
                // An occupant needs an active object and a move component. Its room is found from
                // move.GetPosition().
                if (oBuffer[i] && oBuffer[i].gameObject != null && oBuffer[i].gameObject.activeInHierarchy && oBuffer[i].move)
                {
                    Register(oBuffer[i], oBuffer[i].move.GetPosition(), false);
                }
            }


            // Temporary entries carry their own room rather than a position. They go back under
            // that same room with no activity filtering.
            for (int i = 0; i < toBuffer.Count; i++)
            {
                Register(toBuffer[i], toBuffer[i].room, false);
            }

            aBuffer.Clear();
            rBuffer.Clear();
            oBuffer.Clear();
            toBuffer.Clear();
        }

        /// <summary>
        /// Finds the room containing position, with attractor.relatedRoomData also passed to the
        /// lookup, and files the attractor there. Nothing happens when no rooms exist or the
        /// position lies in no room. A feedback asset is instantiated at the position only when
        /// none is attached yet. With checkExist true the attractor is added only if that room's
        /// list lacks it; this does not stop it from appearing under another room.
        /// </summary>
        public static void Register(GridManager.Attractor attractor, Vector2 position, MagicAsset feedback, bool checkExist = false)
        {
            if (RoomHandler.roomList.Count == 0)
                return;
            RoomData currentKey = RoomHandler.GetRoomFromPosition(position, attractor.relatedRoomData);
            if (currentKey)
            {
                if (attractor.feedbackPooledComp == null && feedback!=null)
                {
                    var item = PoolManager.Instantiate(feedback, position, null);
                    attractor.feedbackPooledComp = item.Item2;
                }
                PerRoomData perRoomData = null;
                lock (allData)
                    if (allData.TryGetValue(currentKey, out perRoomData))
                    {
                        lock (perRoomData.attractors)
                        {
                            if (checkExist)
                            {

                                MagicGameObject.AddUniqueList(perRoomData.attractors, attractor);
                            }
                            else
                            {
                                perRoomData.attractors.Add(attractor);
                            }

                            // gridPosition is recomputed on every registration, so registering
                            // again after a move updates the attractor's cell.
                            attractor.gridPosition = currentKey.WorldToCell(position);
                        }
                    }
                    else
                    {
                        PerRoomData newData = perRoomDataPool.GetNextAvailable();
                        newData.attractors.Clear();
                        newData.attractors.Add(attractor);
                        newData.repulsives.Clear();
                        newData.occupation.Clear();
                        newData.tempOccupation.Clear();
                        allData[currentKey] = newData;

                        attractor.gridPosition = currentKey.WorldToCell(position);
                    }
            }
        }

        /// <summary>
        /// Follows the same flow as the attractor overload, with gridOcc.roomC.myRoom passed to the
        /// room lookup. No grid position is stored, and unlike the attractor and temporary
        /// overloads the per-room list gets no lock of its own.
        /// </summary>
        public static void Register(GridOccupationBehavior gridOcc, Vector2 position, bool checkExist = false)
        {
            if (RoomHandler.roomList.Count == 0)
                return;
            RoomData currentKey = RoomHandler.GetRoomFromPosition(position, gridOcc.roomC.myRoom);
            if (currentKey)
            {
                PerRoomData perRoomData = null;
                lock (allData)
                    if (allData.TryGetValue(currentKey, out perRoomData))
                    {
                        if (checkExist)
                        {
                            MagicGameObject.AddUniqueList(perRoomData.occupation, gridOcc);
                        }
                        else
                        {
                            perRoomData.occupation.Add(gridOcc);
                        }
                    }
                    else
                    {
                        PerRoomData newData = perRoomDataPool.GetNextAvailable();
                        newData.attractors.Clear();
                        newData.repulsives.Clear();
                        newData.occupation.Clear();
                        newData.tempOccupation.Clear();
                        newData.occupation.Add(gridOcc);
                        allData[currentKey] = newData;
                    }
            }
        }

        /// <summary>
        /// Uses the given room directly instead of looking one up from a position. A falsy myRoom,
        /// or an empty room list, leaves the entry unregistered.
        /// </summary>
        public static void Register(TemporaryGridOccupationManager.TemporaryGridOccupationData gridOcc, RoomData myRoom, bool checkExist = false)
        {
            if (RoomHandler.roomList.Count == 0)
                return;
            if (myRoom)
            {
                PerRoomData perRoomData = null;
                lock (allData)
                    if (allData.TryGetValue(myRoom, out perRoomData))
                    {
                        lock (perRoomData.tempOccupation)
                        {
                            if (checkExist)
                            {
                                MagicGameObject.AddUniqueList(perRoomData.tempOccupation, gridOcc);
                            }
                            else
                            {
                                perRoomData.tempOccupation.Add(gridOcc);
                            }
                        }
                    }
                    else
                    {
                        PerRoomData newData = perRoomDataPool.GetNextAvailable();
                        newData.attractors.Clear();
                        newData.repulsives.Clear();
                        newData.occupation.Clear();
                        newData.tempOccupation.Clear();
                        newData.tempOccupation.Add(gridOcc);
                        allData[myRoom] = newData;
                    }
            }
        }


        /// <summary>
        /// The room comes from the controller's transform position with no extra room passed in,
        /// and CurrentGridPosition is set to that position's cell. It always appends without a
        /// duplicate check. Registering the same repulsive twice therefore lists it twice, and a
        /// single UnRegister, which removes one occurrence per room, leaves one behind.
        /// </summary>
        public static void Register(RepulsiveBehavior repulsive)
        {
            if (RoomHandler.roomList.Count == 0)
                return;

            RoomData currentKey = RoomHandler.GetRoomFromPosition(repulsive.controller.Transform.position, null);
            if (!currentKey)
                return;
            PerRoomData perRoomData = null;
            lock (allData)
                if (allData.TryGetValue(currentKey, out perRoomData))
                {
                    perRoomData.repulsives.Add(repulsive);
                    repulsive.CurrentGridPosition = currentKey.WorldToCell(repulsive.controller.Transform.position);
                }
                else
                {
                    PerRoomData newData = perRoomDataPool.GetNextAvailable();
                    newData.attractors.Clear();
                    newData.repulsives.Clear();
                    newData.repulsives.Add(repulsive);
                    newData.occupation.Clear();
                    newData.tempOccupation.Clear();
                    allData[currentKey] = newData;
                    repulsive.CurrentGridPosition = currentKey.WorldToCell(repulsive.controller.Transform.position);
                }
        }

        /// <summary>
        /// Does nothing unless a GridManager exists. Otherwise it releases the feedback instance
        /// and removes the attractor from every room's list. In each room it was removed from, the
        /// grid cell at gridPosition is set to GetMinValueAround's result plus one, so a returned 3
        /// writes 4, and the attractor slot for that cell is set to null.
        /// </summary>
        public static void UnRegister(GridManager.Attractor attractor)
        {
            if (!SingletonMagic<GridManager>.singletonNoGet)
                return;
            if (attractor.feedbackPooledComp)
            {
                PoolManager.Release(attractor.feedbackPooledComp, false,true);
                attractor.feedbackPooledComp = null;
            }
            lock (allData)
            {
                foreach (var item in allData)
                {
                    lock (item.Value.attractors)
                    {
                        if (item.Value.attractors.Remove(attractor))
                        {
                            GridManager.GridRunTime g = SingletonMagic<GridManager>.singleton.GetGridCorrespondingToRoom(item.Key);
                            if (g != null)
                            {
                                float maxDist = SingletonMagic<GridManager>.singleton.GetMinValueAround(g.finalGrid, attractor.gridPosition);
                                g.finalGrid.Set(attractor.gridPosition.x, attractor.gridPosition.y, maxDist + 1);
                                g.attractors.Set(attractor.gridPosition.x, attractor.gridPosition.y, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first matching entry from each room's list. As with the other UnRegister
        /// overloads below, room entries remain in allData even when their lists end up empty.
        /// </summary>
        public static void UnRegister(RepulsiveBehavior repulsive)
        {
            lock (allData)
            {
                foreach (var item in allData)
                {
                    item.Value.repulsives.Remove(repulsive);
                }
            }
        }

        public static void UnRegister(GridOccupationBehavior occup)
        {
            lock (allData)
            {
                foreach (var item in allData)
                {
                    item.Value.occupation.Remove(occup);
                }
            }
        }

        public static void  UnRegister(TemporaryGridOccupationManager.TemporaryGridOccupationData occup)
        {
            lock (allData)
            {
                foreach (var item in allData)
                {
                    item.Value.tempOccupation.Remove(occup);
                }
            }
        }

        /// <summary>
        /// Clears the caller's list, then refills it with the attractors of each room in
        /// GridManager.RoomDataToUpdate and of that room's closeRooms. Each attractor's
        /// relatedRoomData is stamped with the room it was found under. A room that is both in the
        /// update list and close to another listed room is visited twice. Its attractors then
        /// appear twice in the output and keep the relatedRoomData from the last visit.
        /// </summary>
        public static void RefreshAttractorsFromPlayerAndCloseRooms(List<GridManager.Attractor> attractorsFromPlayerAndCloseRooms)
        {
            attractorsFromPlayerAndCloseRooms.Clear();
            var RoomDataToUpdate = SingletonMagic<GridManager>.singleton.RoomDataToUpdate;
            // The loop body is a try on its own, so an exception while handling one room is
            // swallowed and the loop moves on to the next room.
            for (int i = 0; i < RoomDataToUpdate.Count; i++)

                try
                {
                    lock (attractorsFromPlayerAndCloseRooms)
                    {
                        RoomData currentKey = RoomDataToUpdate[i];
                        PerRoomData perRoomData = null;
                        if (currentKey)
                            lock (allData)
                            {
                                if (allData.TryGetValue(currentKey, out perRoomData))
                                {
                                    lock (perRoomData.attractors)
                                    {
                                        for (int j = 0; j < perRoomData.attractors.Count; j++)
                                        {
                                            perRoomData.attractors[j].relatedRoomData = currentKey;
                                        }
                                        attractorsFromPlayerAndCloseRooms.AddRange((perRoomData.attractors));
                                    }
                                }

                                for (int j = 0; j < currentKey.closeRooms.Count; j++)
                                {
                                    RoomData currentKeyClose = currentKey.closeRooms[j];
                                    if (!currentKeyClose)
                                        continue;
                                    if (allData.TryGetValue(currentKeyClose, out perRoomData))
                                    {
                                        lock (perRoomData.attractors)
                                        {
                                            for (int k = 0; k < perRoomData.attractors.Count; k++)
                                            {
                                                perRoomData.attractors[k].relatedRoomData = currentKeyClose;
                                            }
                                            attractorsFromPlayerAndCloseRooms.AddRange((perRoomData.attractors));
                                        }
                                    }
                                }

                            }
                    }

                }
                catch (System.Exception)
                {

                }
        }
    }
    /// <summary>
    /// Keeps its attractor registered while the component is enabled. It links attractorRelated to
    /// the AttractorWithDependance found under the controller, registers with a duplicate check on
    /// Start and OnEnable, and unregisters on OnDisable.
    /// </summary>
    public class AttractorBehavior : MagicBehavior
    {
        public GridManager.Attractor attractor;


        public AttractorWithDependance related;

        public Vector2Int CurrentGridPosition { get; internal set; }

        /// <summary>
        /// Searches the controller's children only when related is unassigned, and sets
        /// attractorRelated only when it is empty. Start and OnEnable later overwrite
        /// attractorRelated with related unconditionally.
        /// </summary>
        protected override void LinkAllDependencies()
        {
            if (related == null)
            {
                related = controller.GetComponentInChildren<AttractorWithDependance>();
            }
            if(attractor.attractorRelated == null)
                attractor.attractorRelated = related;
        }



        void Start()
        {
            attractor.attractorRelated = related;
            // Registers at this transform's position. Later recompute passes place the attractor
            // by attractorRelated's position plus offsetPosition instead. The duplicate check
            // keeps Start and OnEnable from listing it twice when both run for the same room.
            AttractorAndRepulsiveManager.Register(attractor, transform.position,null, true);
        }

        public void OnEnable()
        {
            attractor.attractorRelated = related;
            AttractorAndRepulsiveManager.Register(attractor, transform.position, null, true);
        }

        public void OnDisable()
        {
            AttractorAndRepulsiveManager.UnRegister(attractor);
        }
    }
}
