/*
 * Tracks which room a controller's position falls in and keeps that controller registered under
 * the room with RegisterControllerHandler and in LevelManager.releasePerRoom. Update polls every
 * CheckEvery seconds once a player has spawned. A poll normally re-resolves the room through
 * DoCheck. When a global recheck has flagged the detector, the poll instead tests whether
 * GridManager still updates its room, and if not, queues the controller with RoomChangeDisabler to
 * be deactivated or pooled. Two static CheapLists hold live detectors and deactivated ones waiting
 * to come back, and activeRIndex and disabledRIndex must always match each detector's slot in
 * them, with -1 meaning not listed.
 */
using System;
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic;
using Magic.DefaultNamespace.EntityEntries;
using Magic.Entities;
using Magic.Helpers;
using Magic.NanoSystem;
using Magic.NanoSystem.GameActions.Actions;
using Magic.NanoSystem.GameActions.Core;
using Magic.Packages.MagicContent;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicVisual.Runtime.Sequence;
using Magic.RoomEditor;
using Magic.SharedInterface.Core;
using Magic.SharedInterface.Core.SpawnHandling;
using Magic.SharedInterface.Gameplay;
using Magic.UI;
using Magic.Utils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class RoomChangeDetector : MagicBehavior, IOnEnable, IOnDisable
{
    /// <summary>
    /// When true, the detector joins activeRoomChangeDetectors on enable and can be taken out once
    /// its room is no longer updated.
    /// </summary>
    public bool disableWhenInFarRoom = true;
    /// <summary>
    /// Picks the deactivation mode: true deactivates the controller and lists the detector for
    /// re-enabling later; false queues the controller for release to its pool and does not list it
    /// for re-enabling.
    /// </summary>
    public bool ShouldBeReEnabledWhenClose = true;

    public bool showDebug = false;

    /// <summary>
    /// While false, assignments to myRoom are dropped entirely, so neither the registration nor the
    /// stored room changes.
    /// </summary>
    public bool CanUpdateRoom { get; set; } = true;

    Magic.RoomEditor.RoomData _myRoom;

    public Magic.RoomEditor.RoomData myRoom
    {
        get { return _myRoom; }
        // The controller's registration moves from the old room to the new one before the new room
        // is stored, so UpdateRegistrationRoom still sees the previous value.
        private set
        {
            if (CanUpdateRoom)
            {
                UpdateRegistrationRoom(_myRoom, value);
                _myRoom = value;
            }
        }
    }

    /// <summary>
    /// DoCheck invokes BeforeRoomChanged with the old room before storing the new one, and
    /// OnRoomChanged with the new room afterwards.
    /// </summary>
    public Action<Magic.RoomEditor.RoomData> OnRoomChanged { get; set; }
    public Action<Magic.RoomEditor.RoomData> BeforeRoomChanged { get; set; }
    /// <summary>
    /// Add returns a slot index that the detector keeps in activeRIndex or disabledRIndex and must
    /// pass back to Remove.
    /// </summary>
    public static CheapList<RoomChangeDetector> activeRoomChangeDetectors = new CheapList<RoomChangeDetector>(10);
    public static CheapList<RoomChangeDetector> disabledRoomChangeDetectors = new CheapList<RoomChangeDetector>(10);
    public int activeRIndex { get; set; } = -1;
    public int disabledRIndex { get; set; } = -1;
    /// <summary>
    /// OnWillDisable fires just before a detector leaves the active list; OnWillEnable fires
    /// whenever CheckInUpdatedRoom finds the room updated, even if the object is already active.
    /// </summary>
    public Action OnWillDisable { get; set; }
    public Action OnWillEnable { get; set; }
    /// <summary>
    /// RoomChangeDisabler.Add sets this flag and ignores detectors that already have it, so a
    /// detector is queued once. Enabling clears it, and so does RoomChangeDisabler.Remove.
    /// </summary>
    public bool WillBeDisabledSoon { get; set; }

    /// <summary>
    /// Unregisters from the old room using the stored list index, then registers under the new room
    /// and keeps the returned index for the next unregister. It then moves the controller's
    /// GameObject from the old room's releasePerRoom list to the new room's list, creating that
    /// list on first use. With a null newRoom the object only leaves the old list.
    /// </summary>
    public void UpdateRegistrationRoom(Magic.RoomEditor.RoomData oldRoom, Magic.RoomEditor.RoomData newRoom)
    {
        if (controller)
        {
            if (RegisterControllerHandler.singleton)
            {
                RegisterControllerHandler.singleton.UnregisterControllerByRoom(oldRoom,
                    controller.controllerType,
                    controller, currentControllerRoomTypeListIndex);
                currentControllerRoomTypeListIndex = RegisterControllerHandler.singleton.RegisterControllerByRoom(newRoom,
                    controller.controllerType,
                    controller);
            }
        }
        else
        {
            // Unity's bool conversion keeps a destroyed detector from reading transform.root just
            // to log.
            if (this && transform)
            {
                MagicDebug.DebugLogError("RoomChangeDetector null controller : " + transform.root.name, null);
            }
        }

        List<GameObject> onUnloadRoomPooledObjects;
        if (oldRoom && LevelManager.releasePerRoom.TryGetValue(oldRoom, out onUnloadRoomPooledObjects))
        {
            onUnloadRoomPooledObjects.Remove(controller.gameObject);
        }

        if (newRoom)
        {
            if (LevelManager.releasePerRoom.TryGetValue(newRoom, out onUnloadRoomPooledObjects))
            {
            }
            else
            {
                LevelManager.releasePerRoom[newRoom] = new List<GameObject>();
            }

            LevelManager.releasePerRoom[newRoom].AddUniqueList(controller.gameObject);
        }
    }

    /// <summary>
    /// Unregisters from the current room only when the RegisterControllerHandler singleton exists.
    /// With setRoomToNull, the null goes through the myRoom setter, so the GameObject also leaves
    /// that room's releasePerRoom list, as long as CanUpdateRoom is true.
    /// </summary>
    public void ResetAll(bool setRoomToNull = false)
    {
        if (SingletonMagic<RegisterControllerHandler>.singletonNoGet)
        {
            SingletonMagic<RegisterControllerHandler>.singleton.UnregisterControllerByRoom(myRoom,
                controller.controllerType,
                controller, currentControllerRoomTypeListIndex);
        }

        if (setRoomToNull)
        {
            myRoom = null;
        }
    }

    /// <summary>
    /// Slot returned by RegisterControllerByRoom; -1 before any registration.
    /// </summary>
    int currentControllerRoomTypeListIndex = -1;
    /// <summary>
    /// Seconds between polls. Time is reset to 0 on each poll, so any excess over 0.2 s is dropped
    /// and polls run at most about five times per second.
    /// </summary>
    public const float CheckEvery = 0.2f;
    float time;
    bool nextTimeCheck = true;

    public void Update()
    {
        time += Time.deltaTime;
        if (PlayerSpawner.AtLeastOneSpawnedPlayer() && time > CheckEvery)
        {
            time = 0;
            // A far-room check uses up that poll; the position is still refreshed, by the DoCheck
            // inside CheckNotInUpdatedRoom. Only CheckEveryThing sets the flag back to true.
            if (nextTimeCheck && disableWhenInFarRoom)
            {
                nextTimeCheck = false;
                CheckNotInUpdatedRoom();
            }
            else
            {
                DoCheck(controller.Transform.position);
            }
        }
    }

    /// <summary>
    /// Does nothing until rooms exist, and passes the current room to GetRoomFromPosition as a
    /// hint. Returns true only for a non-null room different from the stored one, so a position in
    /// no room keeps the old room. If CanUpdateRoom is false, the callbacks still run and true is
    /// returned while myRoom keeps its old value.
    /// </summary>
    public bool DoCheck(Vector2 pos)
    {
        if (RoomHandler.roomList.Count > 0)
        {
            var newRoom = RoomHandler.GetRoomFromPosition(pos, myRoom);
            if (newRoom && newRoom != myRoom)
            {
                if (BeforeRoomChanged != null)
                {
                    BeforeRoomChanged(myRoom);
                }

                myRoom = newRoom;
                if (showDebug)
                {
                    UpdateUI();
                }

                if (OnRoomChanged != null)
                {
                    OnRoomChanged(newRoom);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shared with the DebugUI module on enable when showDebug is set; UpdateUI rewrites its value.
    /// </summary>
    private DebugUIDataStruc toDebugString = new DebugUIDataStruc();

    /// <summary>
    /// Refreshes the room first. If GridManager exists and does not update that room, the detector
    /// is handed to RoomChangeDisabler and taken out of the active list. Returns true only when
    /// that happened.
    /// </summary>
    public bool CheckNotInUpdatedRoom()
    {
        DoCheck(controller.Transform.position);
        if (SingletonMagic<GridManager>.singletonNoGet &&
            !SingletonMagic<GridManager>.singleton.RoomIsUpdated(myRoom))
        {
            if (ShouldBeReEnabledWhenClose)
            {
                disabledRIndex = disabledRoomChangeDetectors.Add(this);
                SingletonMagic<RoomChangeDisabler>.singleton.Add(this);
            }
            else
            {
                SingletonMagic<RoomChangeDisabler>.singleton.Add(this, true);
            }

            if (OnWillDisable != null)
            {
                OnWillDisable();
            }

            // Because activeRIndex becomes -1 here, the later OnDisableBehavior skips its own
            // removal.
            activeRoomChangeDetectors.Remove(activeRIndex, this);
            activeRIndex = -1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Queues reactivation only when the controller's GameObject is inactive in the hierarchy. It
    /// leaves the disabled list, any pending disable or unpool is cancelled, and it joins the
    /// enable queue. An object still active returns false and stays as it is.
    /// </summary>
    public bool CheckInUpdatedRoom()
    {
        DoCheck(controller.Transform.position);
        if (SingletonMagic<GridManager>.singletonNoGet && SingletonMagic<GridManager>.singleton.RoomIsUpdated(myRoom))
        {
            if (OnWillEnable != null)
            {
                OnWillEnable();
            }
            if (!controller.gameObject.activeInHierarchy)
            {
                disabledRoomChangeDetectors.Remove(disabledRIndex, this);
                SingletonMagic<RoomChangeDisabler>.singleton.Remove(this);
                SingletonMagic<RoomChangeDisabler>.singleton.AddToEnable(this);
                disabledRIndex = -1;
                return true;
            }
        }

        return false;
    }

    protected override void LinkAllDependencies()
    {
    }

    /// <summary>
    /// Clearing the room first makes the following DoCheck see a change. The controller is
    /// therefore re-registered under the room at its current position, and both callbacks fire.
    /// </summary>
    public void OnEnableBehavior()
    {
        WillBeDisabledSoon = false;
        myRoom = null;
        DoCheck(controller.transform.position);
        if (disableWhenInFarRoom)
        {
            activeRIndex = activeRoomChangeDetectors.Add(this);
        }

        if (showDebug)
        {
            ((DebugUIAll) SingletonNoEdit<UIModuleManager>.singleton.GetModule("DebugUI")).DebugScriptToUiText[
                    "RoomChange"] =
                toDebugString;
        }
    }

    /// <summary>
    /// Leaves the active list if still in it, then unregisters but keeps myRoom. Any disabled-list
    /// entry stays so the detector can still be re-enabled.
    /// </summary>
    public void OnDisableBehavior()
    {
        if (disableWhenInFarRoom)
        {
            if (activeRIndex != -1)
            {
                activeRoomChangeDetectors.Remove(activeRIndex, this);
                activeRIndex = -1;
            }
        }

        ResetAll();
    }

    /// <summary>
    /// Stops EffectiveCheckDisabledObjects from visiting a destroyed detector.
    /// </summary>
    public void OnDestroy()
    {
        if (disabledRIndex != -1)
        {
            disabledRoomChangeDetectors.Remove(disabledRIndex, this);
            disabledRIndex = -1;
        }
    }

    public static void OnPlayerChangedRoom(Magic.RoomEditor.RoomData newRoom)
    {
        CheckEveryThing();
    }

    /// <summary>
    /// GridManager's GetRoomsToUpdate runs first, so the checks that follow use its result. Waiting
    /// detectors whose rooms are updated are queued for enabling. Live detectors are only flagged,
    /// so each runs its far-room test on its own next poll.
    /// </summary>
    public static void CheckEveryThing()
    {
        if (SingletonMagic<GridManager>.singletonNoGet)
        {
            SingletonMagic<GridManager>.singleton.GetRoomsToUpdate();
        }

        EffectiveCheckDisabledObjects();
        EffectiveCheckEnabledObjects();
    }

    static void EffectiveCheckEnabledObjects()
    {
        int orderID = 0;
        int index;
        RoomChangeDetector obj;

        while (activeRoomChangeDetectors.GetNext(ref orderID, out index, out obj))
        {
            obj.nextTimeCheck = true;
        }
    }

    public static void EffectiveCheckDisabledObjects()
    {
        int orderID = 0;
        int index;
        RoomChangeDetector obj;

        // Entries are removed during the walk, and orderID is stepped back by one after each
        // removal before GetNext is called again.
        while (disabledRoomChangeDetectors.GetNext(ref orderID, out index, out obj))
        {
            if (obj.CheckInUpdatedRoom())
            {
                disabledRoomChangeDetectors.Remove(index, obj);
                orderID--;
            }
        }
    }

    /// <summary>
    /// Opts out of far-room disabling by clearing the flag, so later polls and enables skip the
    /// far-room test. It acts only while the detector is listed.
    /// </summary>
    public void RemoveFromActiveRoomDetector()
    {
        if (activeRIndex != -1)
        {
            disableWhenInFarRoom = false;
            activeRoomChangeDetectors.Remove(activeRIndex, this);
            activeRIndex = -1;
        }
    }

    /// <summary>
    /// Counterpart of RemoveFromActiveRoomDetector: it opts back in only when the detector is not
    /// listed.
    /// </summary>
    public void ReEnableFromActiveRoomDetector()
    {
        if (activeRIndex == -1)
        {
            disableWhenInFarRoom = true;
            activeRIndex = activeRoomChangeDetectors.Add(this);
        }
    }

    /// <summary>
    /// Writes the room's runtimeIndexInGraph and scene name into the shared debug holder.
    /// </summary>
    void UpdateUI()
    {
        if (showDebug)
        {
            if (myRoom != null)
            {
                toDebugString.value = "ID: " + myRoom.runtimeIndexInGraph + " /Room : " +
                                      myRoom.gameObject.scene.name;
            }
        }
    }
}
