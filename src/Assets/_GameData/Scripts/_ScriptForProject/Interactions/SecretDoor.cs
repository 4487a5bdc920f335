/*
 * A hidden passage between two rooms that opens when the player triggers it. RegisterEvent arms
 * it; after that, Update tracks whether the first player is within triggerDistance and replays the
 * hint actions at random intervals while they stay near. Depending on triggerType, the door opens
 * on a listened game-run event that arrives while the player is in range, or on a touch reported
 * by the collider enumerator. Opening runs the trigger actions at once, disarms the door, and
 * after a fixed delay removes the wall at this room's door and at the linked door in the other
 * room. Both room/door pairs must be set beforehand through SetRoomDataReferences and
 * SetOtherDoorReference.
 */
using I2.Loc;
using Magic;
using Magic.Gameplay;
using Magic.Gameplay.GameRunEvents;
using Magic.Helpers;
using Magic.RoomEditor;
using MagicLib;
using MagicUI;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SecretDoor : MagicBehavior, ISetRoomRefrences
{
    public enum TriggerType
    {
        GameRunEvent,
        Distance,
    }
    public TriggerType triggerType;

    [GameRunEvent]
    public List<string> eventToListen;
    public float triggerDistance = 3f;

    public CollidingEnumerator colTrigger;
    public ActionTarget fxTarget;
    [Tooltip("offset direction is based on door direction")]
    public float fxOffset = 1f;
    public GameAction[] hintActions;
    public GameAction[] toDoOnTrigger;

    public Vector2 delayBetweenHint = new Vector2(5f, 10f);

    /// <summary>
    /// Filled through SetRoomDataReferences and serialized, unlike the other-room pair, which is
    /// only held at runtime.
    /// </summary>
    [SerializeField, HideInInspector]
    private RoomData.DoorDataAndPrefab m_door = null;
    [SerializeField, HideInInspector]
    private RoomData m_room = null;


    private RoomData.DoorDataAndPrefab m_otherDoor = null;
    private RoomData m_otherRoom = null;

    /// <summary>
    /// True from RegisterEvent until DoorTriggered or OnDisable. It gates Update, and it limits the
    /// unsubscribe in OnDisable to cases where a subscription was made.
    /// </summary>
    private bool isActive = false;
    private bool isInRange = false;
    /// <summary>
    /// Seconds left until the next hint while the player stays in range.
    /// </summary>
    private float triggerCounter = 0f;
    private MagicCustomController playerController;

    public RoomData CurrentRoom { get { return m_room; } }
    public RoomData OtherRoom { get { return m_otherRoom; } }
    private const float delayDoorDisable = 0.7f;
    /// <summary>
    /// Cached lazily; stays null, and is looked up again on each access, until a first player
    /// exists.
    /// </summary>
    protected MagicCustomController PlayerController
    {
        get
        {
            if (playerController == null)
            {
                if (PlayerSpawner.GetFirstPlayer())
                {
                    playerController = PlayerSpawner.GetFirstPlayer().controller;
                }
            }
            return playerController;
        }
    }

    void Start()
    {
        if(fxTarget != null && m_door != null)
        {
            // Pushes the effect point along the door's facing; an orientation of (1,0) with
            // fxOffset 1 moves it one unit right.
            fxTarget.transform.position += (Vector3)m_door.GetOrientationVector() * fxOffset;
        }
    }

    private void EffectiveDisableDoor()
    {
        // Both rooms must be known; if the other door was never linked, the wall is left in place.
        if (m_room && m_otherRoom)
        {
            m_room.DisableDoorWall(m_door);
            m_otherRoom.DisableDoorWall(m_otherDoor);

            m_room.EnableObjectsInDoor(m_door);
            m_otherRoom.EnableObjectsInDoor(m_otherDoor);
        }
    }

    public void RegisterEvent()
    {
        isActive = true;
        switch (triggerType)
        {
            case TriggerType.GameRunEvent:
                // The final true registers; OnDisable and DoorTriggered pass false with the same
                // list to unregister.
                GameRunManager.singleton.RegisterOnGameRunEvents(eventToListen, OnReceiveEvent, true);
                break;
            case TriggerType.Distance:
                colTrigger.StartCollidingEvent += OnPlayerTouchSecret;
                break;
        }
    }

    private void OnReceiveEvent(GameRunEvent evt)
    {
        // A matching event opens the door only if the player is within triggerDistance at that
        // moment; otherwise the event is dropped.
        if (PlayerIsInTriggerRange())
        {
            DoorTriggered();
        }
    }
    public void Update()
    {
        if (isActive)
        {
            if (PlayerIsInTriggerRange())
            {
                // Entering range shows a hint at once only if no earlier countdown is still
                // running, so stepping in and out quickly does not repeat hints.
                if (!isInRange && triggerCounter <= 0)
                {
                    ShowHint();
                }

                isInRange = true;
            }
            else
                isInRange = false;

            if (isInRange)
            {
                // The countdown only runs while in range, so leaving pauses it rather than
                // resetting it.
                triggerCounter -= Time.deltaTime;

                if (triggerCounter <= 0)
                {
                    ShowHint();
                }
            }
        }
    }

    void ShowHint()
    {
        if (hintActions != null)
            hintActions.Execute(fxTarget);

        // delayBetweenHint is read as (min, max) seconds; the default (5,10) schedules the next
        // hint 5 to 10 seconds later.
        triggerCounter = UnityEngine.Random.Range(delayBetweenHint.x, delayBetweenHint.y);
    }

    bool PlayerIsInTriggerRange()
    {
        if (PlayerController == null) return false;
        // The Vector2 conversion drops z. The squared distance is compared to triggerDistance
        // squared, so the default 3 means a squared distance under 9.
        float mag = Vector2.SqrMagnitude(PlayerController.transform.position - transform.position);

        return PlayerController && mag < triggerDistance * triggerDistance;
    }

    public void OnDisable()
    {
        if (isActive)
        {
            switch (triggerType)
            {
                case TriggerType.GameRunEvent:
                    GameRunManager.singleton.RegisterOnGameRunEvents(eventToListen, OnReceiveEvent, false);
                    break;
                case TriggerType.Distance:
                    colTrigger.StartCollidingEvent -= OnPlayerTouchSecret;
                    break;
            }
            isActive = false;
            isInRange = false;
        }
    }

    void OnOpenTrigger()
    {
        for (int i = 0; i < toDoOnTrigger.Length; i++)
        {
            // Null entries are skipped.
            if(toDoOnTrigger[i])
                toDoOnTrigger[i].Action(fxTarget);
        }
    }
    void DoorTriggered()
    {
        // The wall removal waits delayDoorDisable (0.7 s), while the trigger actions start now.
        MagicUtility.RunAfter(() => { EffectiveDisableDoor(); }, delayDoorDisable);

        OnOpenTrigger();

        // Disarms the door so Update stops hinting and it cannot trigger twice.
        isActive = false;
        isInRange = false;
        switch (triggerType)
        {
            case TriggerType.GameRunEvent:
                GameRunManager.singleton.RegisterOnGameRunEvents(eventToListen, OnReceiveEvent, false);
                break;
            case TriggerType.Distance:
                colTrigger.StartCollidingEvent -= OnPlayerTouchSecret;
                break;
        }
    }

    public void SetRoomDataReferences(RoomData room, RoomData.DoorDataAndPrefab door)
    {
        m_room = room;
        m_door = door;
    }

    public void SetOtherDoorReference(RoomData otherRoom, RoomData.DoorDataAndPrefab otherDoor)
    {
        m_otherRoom = otherRoom;
        m_otherDoor = otherDoor;
    }

    /// <summary>
    /// In Distance mode, any touch that colTrigger reports opens the door; the touching object is
    /// not checked.
    /// </summary>
    public void OnPlayerTouchSecret(GameObject g, Collider2D collision)
    {
        DoorTriggered();
    }
    protected override void LinkAllDependencies()
    {
    }
}
