/*
 * Spreads activation changes for room detectors over several frames. Detectors are queued in three
 * static lists: toEnable to reactivate, toDisable to release then deactivate, and toUnpool to
 * return to the pool. Update serves them from the front, in that priority, at most
 * maxDisablePerFrame in total per frame. A separate queue of plain GameObject activation requests
 * uses pooled holders and drains at maxDisableDirectObjectPerFrame per frame, plus a catch-up
 * amount when it grows long. Start hooks level unloading: DisableAll releases the controllers of
 * queued and registered detectors, and GameObjectUnload purges a released object's detector from
 * every queue and registry.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class RoomChangeDisabler : SingletonMagic<RoomChangeDisabler>
{
    static List<RoomChangeDetector> toDisable = new List<RoomChangeDetector>();
    static List<RoomChangeDetector> toUnpool = new List<RoomChangeDetector>();
    static List<RoomChangeDetector> toEnable = new List<RoomChangeDetector>();
    /// <summary>
    /// One budget shared by all three detector queues in a frame, not one per queue.
    /// </summary>
    public int maxDisablePerFrame = 5;
    /// <summary>
    /// Base number of GameObject activation requests applied per frame.
    /// </summary>
    public int maxDisableDirectObjectPerFrame = 20;

    [Serializable]
    public class GameObjectToEnableDisable
    {
        public GameObject toEnableDisable;
        public bool enable;
    }

    static List<GameObjectToEnableDisable> goToEnableDisable = new List<GameObjectToEnableDisable>(1000);

    static ClassPool<GameObjectToEnableDisable>
        gameObjectToEnableDisablePool = new ClassPool<GameObjectToEnableDisable>(1000, false);

    public void Start()
    {
        LoadSchedulerNotifier.OnUnloadStart += DisableAll;
        LoadSchedulerNotifier.OnUnloadEnd += Clear;
        LevelManager.toDoOnReleasePooledFromUnloadedRoom += GameObjectUnload;
    }

    /// <summary>
    /// Finds the detector among the object's children. It leaves the enable queue, then Remove
    /// drops it from the disable and unpool queues and clears its pending flag. Finally it is taken
    /// out of both static registries using its stored indices.
    /// </summary>
    void GameObjectUnload(GameObject obj)
    {
        var room = obj.GetComponentInChildren<RoomChangeDetector>();
        if (room)
        {
            toEnable.Remove(room);
            Remove(room);
            if (room.activeRIndex != -1)
            {
                RoomChangeDetector.activeRoomChangeDetectors.Remove(room.activeRIndex, room);
            }

            if (room.disabledRIndex != -1)
            {
                RoomChangeDetector.disabledRoomChangeDetectors.Remove(room.disabledRIndex, room);
            }
        }
    }

    /// <summary>
    /// Each iteration handles one entry, so pending enables always run before disables, and
    /// disables before unpools. A null entry, such as a destroyed detector, is dropped but still
    /// uses up a slot. The loop ends early once all three queues are empty.
    /// </summary>
    public void Update()
    {
        for (int i = 0; i < maxDisablePerFrame; i++)
        {
            if (toEnable.Count > 0)
            {
                if (toEnable[0] != null)
                {
                    toEnable[0].controller.gameObject.SetActive(true);
                }

                toEnable.RemoveAt(0);
            }
            else if (toDisable.Count > 0)
            {
                if (toDisable[0] != null)
                {
                    // OnRelease runs on the controller before it is deactivated.
                    toDisable[0].controller.OnRelease();
                    toDisable[0].controller.gameObject.SetActive(false);
                }

                toDisable.RemoveAt(0);
            }
            else if (toUnpool.Count > 0)
            {
                if (toUnpool[0] != null)
                {
                    PoolManager.Release(toUnpool[0].controller.pooled);
                }

                toUnpool.RemoveAt(0);
            }
            else
            {
                break;
            }
        }

        // Catch-up: once more than 30 frames' worth of requests are queued, a quarter of the
        // excess is added, capped at twice the base rate. With 20 per frame the threshold is 600.
        // At 700 queued, (700-600)*0.25 = 25, so 45 run; at 1000, 100 is capped to 40, so 60 run.
        int additionalMoves = 0;
        if (goToEnableDisable.Count > maxDisableDirectObjectPerFrame * 30)
        {
            additionalMoves = Mathf.Min(
                (int) ((goToEnableDisable.Count - maxDisableDirectObjectPerFrame * 30) * 0.25f),
                2 * maxDisableDirectObjectPerFrame);
        }

        for (int i = 0; i < maxDisableDirectObjectPerFrame + additionalMoves; i++)
        {
            if (goToEnableDisable.Count > 0)
            {
                if (goToEnableDisable[0] != null)
                {
                    if (goToEnableDisable[0].toEnableDisable != null)
                    {
                        goToEnableDisable[0].toEnableDisable.SetActive(goToEnableDisable[0].enable);
                    }

                    // The holder goes back to the pool even when its target GameObject was
                    // destroyed.
                    gameObjectToEnableDisablePool.PutBackAvailable(goToEnableDisable[0]);
                }

                goToEnableDisable.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Exact negation of NothingToDisable; neither counts toEnable.
    /// </summary>
    public bool RemainingToDisable()
    {
        return toDisable.Count > 0 || toUnpool.Count > 0;
    }

    public bool NothingToDisable()
    {
        return toDisable.Count <= 0 && toUnpool.Count <= 0;
    }

    /// <summary>
    /// Ignored when the detector is already pending. unPool picks toUnpool instead of toDisable.
    /// </summary>
    public void Add(RoomChangeDetector toAdd, bool unPool = false)
    {
        if (!toAdd.WillBeDisabledSoon)
        {
            toAdd.WillBeDisabledSoon = true;
            if (unPool)
            {
                toUnpool.Add(toAdd);
            }
            else
            {
                toDisable.Add(toAdd);
            }
        }
    }

    /// <summary>
    /// No pending flag is checked here.
    /// </summary>
    public void AddToEnable(RoomChangeDetector toAdd)
    {
        toEnable.Add(toAdd);
    }

    /// <summary>
    /// Cancels a pending disable or unpool and clears the flag; toEnable is left alone.
    /// </summary>
    public void Remove(RoomChangeDetector toAdd)
    {
        toAdd.WillBeDisabledSoon = false;
        toDisable.Remove(toAdd);
        toUnpool.Remove(toAdd);
    }

    /// <summary>
    /// Requests are applied in the order added, one per slot in Update.
    /// </summary>
    public void AddGoToEnableDisable(GameObject toAdd, bool enable)
    {
        var t = gameObjectToEnableDisablePool.GetNextAvailable();
        t.toEnableDisable = toAdd;
        t.enable = enable;
        goToEnableDisable.Add(t);
    }

    /// <summary>
    /// The GameObject request queue is not cleared here.
    /// </summary>
    void Clear()
    {
        toDisable.Clear();
        toEnable.Clear();
        toUnpool.Clear();
    }

    /// <summary>
    /// Releases the controller of every queued detector and every registered one. Each release sits
    /// in its own try, so one failure does not stop the rest.
    /// </summary>
    private void DisableAll()
    {
        for (int i = 0; i < toDisable.Count; i++)
        {
            try
            {
                PoolManager.Release(toDisable[i].controller.pooled);
            }
            catch
            {
            }
        }

        for (int i = 0; i < toEnable.Count; i++)
        {
            try
            {
                PoolManager.Release(toEnable[i].controller.pooled);
            }
            catch
            {
            }
        }

        for (int i = 0; i < toUnpool.Count; i++)
        {
            try
            {
                PoolManager.Release(toUnpool[i].controller.pooled);
            }
            catch
            {
            }
        }

        Clear();


        {
            int orderID = 0;
            int index;
            RoomChangeDetector obj;

            while (RoomChangeDetector.activeRoomChangeDetectors.GetNext(ref orderID, out index, out obj))
            {
                try
                {
                    PoolManager.Release(obj.controller.pooled);
                }
                catch
                {
                }
            }
        }

        {
            int orderID = 0;
            int index;
            RoomChangeDetector obj;

            while (RoomChangeDetector.disabledRoomChangeDetectors.GetNext(ref orderID, out index, out obj))
            {
                try
                {
                    PoolManager.Release(obj.controller.pooled);
                }
                catch
                {
                }
            }
        }
        // Both registries are emptied only after both walks have finished.
        RoomChangeDetector.activeRoomChangeDetectors.Clear();
        RoomChangeDetector.disabledRoomChangeDetectors.Clear();
    }
}
