/*
 * Runs configured game actions when the first player enters the room that this object's detector
 * belongs to, and runs exit actions when the player later moves to another room. On enable, a
 * coroutine waits until a player exists, then subscribes to that player's room-change event. If
 * the player is already in the same room at that point, it fires straight away. Entering runs each
 * enter action once and then starts the stay group; leaving runs the exit actions and stops that
 * group.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Magic.RoomEditor;
using Magic.Helpers;
public class EventOnRoomChangeRoomLeave : MagicBehavior {
    [Serializable]
    public class EventOnRoomChangeRoomLeaveCouple : FlagDataCouple<EventOnRoomChangeRoomLeaveData> { }
    [Serializable]
    public class EventOnRoomChangeRoomLeaveFlagToData : FlagToDataList<EventOnRoomChangeRoomLeaveData, EventOnRoomChangeRoomLeaveCouple> { }

    public EventOnRoomChangeRoomLeaveFlagToData allData = new EventOnRoomChangeRoomLeaveFlagToData();
    public RoomChangeDetector roomChange;

    private RoomChangeDetector playerRoomChange;

    /// <summary>
    /// Set by LaunchEvent and cleared by StopEvent, so exit actions only run for a player who
    /// entered first; a change between two other rooms does nothing.
    /// </summary>
    private bool isStarted = false;
    protected override void LinkAllDependencies() {
        if (roomChange == null) {
            roomChange = controller.GetComponentInChildren<RoomChangeDetector>();
        }
    }

    private void OnEnable() {
        StartCoroutine(MagicUtility.RunWhenTrue(RegisterToEvent,CheckPlayerNotNull));
    }

    /// <summary>
    /// The cached player detector is kept after unsubscribing, so RegisterToEvent reuses it when
    /// the object is enabled again.
    /// </summary>
    private void OnDisable() {
        if (playerRoomChange != null) {
            playerRoomChange.OnRoomChanged -= PlayerRoomChanged;
        }
    }

    private bool CheckPlayerNotNull() {
        return PlayerSpawner.GetFirstPlayer() != null;
    }

    void RegisterToEvent() {
        if (playerRoomChange == null) {
            playerRoomChange = PlayerSpawner.GetFirstPlayer().roomChange;
        }
        playerRoomChange.OnRoomChanged += PlayerRoomChanged;
        // Catches a player who is already standing in this room when the subscription happens,
        // since no room-change event would be raised for them.
        if (playerRoomChange.myRoom == roomChange.myRoom) {
            LaunchEvent();
        }
    }

   

    private void PlayerRoomChanged(RoomData data) {
        if(roomChange.myRoom == data) {
            LaunchEvent();
        } else {
            if(isStarted) {
                StopEvent();
            }
        }
    }

    private void LaunchEvent() {
        isStarted = true;
        for (int i = 0; i < allData.CurrentData.toDoOnRoomEnter.Length; i++) {
            allData.CurrentData.toDoOnRoomEnter[i].Action(this);
        }
        allData.CurrentData.toDoOnStay.StartAll(this);
    }

    private void StopEvent() {
        isStarted = false;
        for (int i = 0; i < allData.CurrentData.toDoOnRoomExit.Length; i++) {
            allData.CurrentData.toDoOnRoomExit[i].Action(this);
        }
        allData.CurrentData.toDoOnStay.StopAll(this);
    }
}
public class EventOnRoomChangeRoomLeaveData : GameData {
    public GameAction[] toDoOnRoomEnter;
    public GameAction[] toDoOnRoomExit;
    public UpdatableGameActionGroup toDoOnStay;
}
