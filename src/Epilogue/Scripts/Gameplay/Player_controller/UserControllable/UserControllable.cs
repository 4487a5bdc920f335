/*
 * Declares the abstract contract for anything a user or AI can control: control mode, input reset,
 * teleporting, PVP hits, safe-place checks and local ownership. It also holds references to the
 * sibling components that drive it. LinkAllDependencies fills any reference left unset by
 * searching the whole hierarchy from the root. UserControllableData holds per-flag settings such
 * as the UI prefab id, camera movement types and GameActions for joystick or mouse-and-keyboard.
 */
using Magic.StateMachine;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

public abstract class UserControllable : MagicBehavior
{
    public GenericInputHandler inputHandler;
    public BaseControllerMovement movementHandler;
    public UturnHandler uturnHandler;
    public GenericControllerHealthManager healthManager;
    public StateMachine Statemachine;
    public ControllerAnimation anim;
    public RoomChangeDetector roomChange;

    public abstract int GetIdPlayerUI_ID();
    public abstract PlayerPrefabType GetPlayerPrefabType();

    public bool InvisibleFromEnemies { get; set; }
    public bool IsTransformation { get; set; }
    public bool Invisible { get; set; }
    /// <summary>
    /// Rewired player whose input drives this controllable; only subclasses assign it.
    /// </summary>
    public Player PlayerInput { get; protected set; }

    public abstract bool IsControlledByPlayer();
    public abstract bool IsControlledByPlayerButNotPlayer();
    public abstract bool IsControlledByAI();

    public abstract void ResetAllInput();

    public abstract void TeleportPlayerTo(UserControllableSimple other);

    public abstract void TeleportTo(Vector2 position);

    public abstract bool CanPVPHitThisController(UserControllableSimple other);

    public abstract bool IsOnSafePlace(bool cornerIsSafe = true, bool canBeOffGroundParam = false);

    public abstract UserControllableSimple SetWillNeverMoveBecauseOfCinematic(bool willMove);

    public abstract bool IsLocalPlayer();

    protected override void LinkAllDependencies()
    {
        // Searched from transform.root so components on sibling branches are found; only null
        // fields are filled, keeping inspector assignments.
        if (inputHandler == null)
            inputHandler = transform.root.GetComponentInChildren<GenericInputHandler>();

        if (movementHandler == null)
            movementHandler = transform.root.GetComponentInChildren<BaseControllerMovement>();

        if (healthManager == null)
            healthManager = transform.root.GetComponentInChildren<GenericControllerHealthManager>();

        if (Statemachine == null)
            Statemachine = transform.root.GetComponentInChildren<StateMachine>();

        if (uturnHandler == null)
            uturnHandler = transform.root.GetComponentInChildren<UturnHandler>();

        if (anim == null)
            anim = transform.root.GetComponentInChildren<ControllerAnimation>();

        if (roomChange == null)
            roomChange = transform.root.GetComponentInChildren<RoomChangeDetector>();
    }
}

public class UserControllableData : GameData
{
    /// <summary>
    /// Read by UserControllableSimple both as the UI id and as the bit index of its
    /// PlayerPrefabType.
    /// </summary>
    public int uniquePlayerPrefabID;
    public Sprite uIspritePortrait;

    public ClassicPlayerCamera.MovementType CameraMovementTypeJoystick;
    public float minimumHorizontal = 0.1f;
    public float deadZoneHorizontal = 0.1f;
    /// <summary>
    /// False makes UserControllableSimple report AI control and read input from the Rewired
    /// "FakePlayer".
    /// </summary>
    public bool reallyUsableByPlayer = true;
    public List<GameAction> toDoOnJoystick = new List<GameAction>();
    public ClassicPlayerCamera.MovementType CameraMovementTypeMouseKeyboard = ClassicPlayerCamera.MovementType.Lerp;
    public List<GameAction> toDoOnMouseKeyboard = new List<GameAction>();
}
