/*
 * Exercises GameAction and the components that run it: actions on a controller, flag-gated groups,
 * trigger zones, trap sensors, input listeners, room enter and exit, movement start and stop, and
 * event listeners. The Probe action records each MonoBehaviour that runs it, so tests can assert
 * exactly which component ran which action and how often. Before each test the constructor builds
 * an input scene with a Jump action. Root builds an inactive controller that takes components
 * before Room.Activate; Body, Zone and TriggerZone set up physics bodies and trigger zones that
 * meet near x = 0.
 */
using System.Collections.Generic;
using Magic.RoomEditor;
using Rewired;
using UnityEngine;
using Xunit;

public class GameActionTests : EngineTest
{
    /// <summary>
    /// Layer 9 holds the bodies and player colliders and is the layer the trap's mask selects;
    /// JumpAction is the action id the input test presses.
    /// </summary>
    const int PlayerLayer = 9, JumpAction = 1;

    public GameActionTests()
    {
        Room.InputScene(null, "Jump");
    }

    // An action that notes who ran it
    public class Probe : GameAction
    {
        /// <summary>
        /// Callers are kept in call order with duplicates, so tests can compare the whole sequence.
        /// </summary>
        public List<MonoBehaviour> callers = new List<MonoBehaviour>();

        public override void Action(MonoBehaviour actionCaller) => callers.Add(actionCaller);
    }

    private static Probe NewProbe() => Room.Data<Probe>("Probe");

    // A controller prefab whose components the test adds before it is linked and placed
    private static GameObject Root(string name, Vector2 position)
    {
        GameObject root = new GameObject(name);
        // Kept inactive so the test can add components before Room.Activate links and places it.
        root.SetActive(false);
        root.transform.position = position;
        root.AddComponent<MagicCustomController>();
        return root;
    }

    // A body on the player's layer, moved by the physics from the left through the zones at x = 0
    private static Rigidbody2D Body(string tag, float y)
    {
        // Layer and tag go on the collider's own object; the trigger zones filter on the tag and
        // the trap's enumerator on the layer.
        GameObject body = new GameObject("Body") { layer = PlayerLayer, tag = tag };
        body.transform.position = new Vector2(-4f, y);
        Rigidbody2D rb = body.AddComponent<Rigidbody2D>();
        rb.gravityScale = 0f;
        // Moving at 10 from x -4, a 1-wide body's front edge reaches a 2-wide zone at x -1 after
        // 0.25 s, and its back edge leaves at x 1 after 0.55 s.
        rb.velocity = new Vector2(10f, 0f);
        body.AddComponent<BoxCollider2D>().size = Vector2.one;
        return rb;
    }

    private static void Zone(GameObject on, float size)
    {
        BoxCollider2D zone = on.AddComponent<BoxCollider2D>();
        // A trigger, so bodies pass through and only raise enter and exit messages.
        zone.isTrigger = true;
        zone.size = new Vector2(size, size);
    }

    [Fact]
    public void ActionsRunOnTheControllerThatCallsThem()
    {
        GameObject root = Root("Door", Vector2.zero);
        Animator animator = root.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController();
        animator.runtimeAnimatorController.AddParameter("Open", AnimatorControllerParameterType.Bool);
        root.AddComponent<ControllerAnimation>().Animator = animator;
        GameObject light = new GameObject("Light");
        light.transform.SetParent(root.transform);
        light.SetActive(false);
        GameObject tester = new GameObject("Actions");
        tester.transform.SetParent(root.transform);
        SetAnimationParamAction open = Room.Data<SetAnimationParamAction>("Open");
        open.parameterType = SetAnimationParamAction.ParamType.Bool;
        open.paramName = "Open";
        open.boolParam = true;
        Flag opened = Room.Flag("FLAG_OPENED");
        AddGlobalFlagAction flag = Room.Data<AddGlobalFlagAction>("Flag");
        // With global false the flag goes on the controller, which ContainsFlag checks.
        flag.global = false;
        flag.flagsToAdd.Add(opened);
        ActivateDeactivateGameObjectsGameAction show = Room.Data<ActivateDeactivateGameObjectsGameAction>("Show");
        show.activate = true;
        // The action finds the inactive child by this name, Light.
        show.gameObjectName = "Light";
        // A null slot sits between the turn and the flag action; the assertions on the flag and
        // the light show the later actions still run.
        tester.AddComponent<ActionsTest>().actions = new GameAction[] { open, Room.Data<DoUturnAction>("Turn"), null, flag, show };

        // The assertions follow straight after activation, with no loop run.
        MagicCustomController controller = Room.Activate(root);

        Assert.True(animator.GetBool("Open"));
        // The turn action leaves the controller's x scale at -1.
        Assert.Equal(-1f, root.transform.localScale.x);
        Assert.True(controller.ContainsFlag(opened));
        Assert.True(light.activeSelf);
    }

    [Fact]
    public void AGroupRunsWhereItsFlagHoldsAndAnActionWhoseFlagLacksDoesNot()
    {
        GameObject root = Root("Chest", Vector2.zero);
        ActionsTest caller = root.AddComponent<ActionsTest>();
        MagicCustomController controller = Room.Activate(root);
        Flag power = Room.Flag("FLAG_POWER");
        controller.AddFlags(new List<Flag> { power });
        Probe first = NewProbe(), second = NewProbe(), refused = NewProbe();
        GameActionGroup group = Room.Data<GameActionGroup>("Group");
        group.actions = new GameAction[] { first, second };
        // The group needs FLAG_POWER, which the controller holds; refused needs FLAG_OTHER, which
        // it lacks.
        ActionIfFlagGroup ifFlag = new ActionIfFlagGroup
        {
            allActions = new[]
            {
                new GameActionIfFlag { action = group, neededFlag = power },
                new GameActionIfFlag { action = refused, neededFlag = Room.Flag("FLAG_OTHER") },
            }
        };

        ifFlag.DoAllIfPossible(controller, caller);

        // The group passes the original caller on to both of its actions.
        Assert.Equal(new MonoBehaviour[] { caller }, first.callers);
        Assert.Equal(new MonoBehaviour[] { caller }, second.callers);
        Assert.Empty(refused.callers);
    }

    // A zone of the level that runs its list when a body tagged Player enters
    private static (TriggerActionList, Probe) TriggerZone(float y)
    {
        GameObject zone = new GameObject("Zone");
        zone.transform.position = new Vector2(0f, y);
        Zone(zone, 2f);
        TriggerActionList list = zone.AddComponent<TriggerActionList>();
        list.triggerType = TriggerActionList.TriggerType.OnTriggerEnter;
        list.tagToReact = new List<string> { "Player" };
        Probe probe = NewProbe();
        // A null entry follows the probe; only the probe's calls are checked.
        list.actions = new List<GameAction> { probe, null };
        return (list, probe);
    }

    [Fact]
    public void ATriggerZoneRunsItsListWhenThePlayerEntersThenSwitchesOff()
    {
        (TriggerActionList list, Probe probe) = TriggerZone(0f);
        list.disableAfterTrigger = true;

        Body("Player", 0f);
        EngineLoop.Run(0.5f);

        // The caller recorded is the TriggerActionList itself.
        Assert.Equal(new MonoBehaviour[] { list }, probe.callers);
        // disableAfterTrigger deactivates the zone's own GameObject.
        Assert.False(list.gameObject.activeSelf);
    }

    // A trap's sensor forwards the engine's trigger messages, through its TriggerListener and its CollidingEnumerator
    [Fact]
    public void ListenersOnATrapRunTheirActionsWhenABodyEntersAndLeaves()
    {
        GameObject root = Root("Trap", Vector2.zero);
        GameObject sensor = new GameObject("Sensor");
        sensor.transform.SetParent(root.transform, false);
        Zone(sensor, 2f);
        sensor.AddComponent<TriggerListener>();
        CollidingEnumerator enumerator = sensor.AddComponent<CollidingEnumerator>();
        enumerator.mask = 1 << PlayerLayer;
        // Without the player-or-controlled requirement, the untagged body with no controller can
        // count.
        enumerator.needToBePlayerOrControlled = false;
        Probe trigger = NewProbe(), enter = NewProbe(), exit = NewProbe();
        ActionOnTriggerListener onTrigger = root.AddComponent<ActionOnTriggerListener>();
        onTrigger.toDoOnTrigger = new GameAction[] { trigger };
        ActionOnCollidingEnumeratorBehavior onColliding = root.AddComponent<ActionOnCollidingEnumeratorBehavior>();
        onColliding.toListen = enumerator;
        onColliding.startCollidingEventActions = new GameAction[] { enter };
        // Two colliding listeners share the enter probe; the expected order in its callers is
        // onColliding, then plain.
        ActionOnCollidingEnumerator plain = sensor.AddComponent<ActionOnCollidingEnumerator>();
        plain.toListen = enumerator;
        plain.startCollidingEventActions = new GameAction[] { enter };
        plain.exitCollidingEventActions = new GameAction[] { exit };
        Room.Activate(root);

        // The body is untagged, so the layer mask, not a tag, lets the enumerator count it.
        Body("Untagged", 0f);
        // By 0.5 s the body, which entered near 0.25 s, is still inside; it leaves near 0.55 s, so
        // the exit runs only during the second run.
        EngineLoop.Run(0.5f);
        Assert.Equal(new MonoBehaviour[] { onTrigger }, trigger.callers);
        Assert.Equal(new MonoBehaviour[] { onColliding, plain }, enter.callers);
        Assert.Empty(exit.callers);

        EngineLoop.Run(0.5f);
        // Only plain was given exit actions; onColliding has start actions only.
        Assert.Equal(new MonoBehaviour[] { plain }, exit.callers);
    }

    // A player of the game: input, health, movement, room detection, and colliders tagged Player
    private static (Player, UserControllableSimple) PlayerAt(Vector2 position)
    {
        GameObject root = Root("Player", position);
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        // The colliders are on a child tagged Player on the player layer.
        GameObject colliders = new GameObject("Colliders") { layer = PlayerLayer, tag = "Player" };
        colliders.transform.SetParent(root.transform, false);
        BaseControllerMovement move = root.AddComponent<BaseControllerMovement>();
        move.physicColComps = new Collider2D[] { colliders.AddComponent<BoxCollider2D>() };
        move.allData.DefaultData = Room.Data<ControllerMovementData>("Move");
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = Room.Data<GenericHealthManagerData>("Health");
        root.AddComponent<RoomChangeDetector>();
        UserControllableSimple user = root.AddComponent<UserControllableSimple>();
        user.allData.DefaultData = Room.Data<UserControllableData>("User");
        root.AddComponent<MagicInputHandler>();
        Room.Activate(root);
        // Returns Rewired player 0 paired with the controller.
        return (ReInput.players.GetPlayer(0), user);
    }

    [Fact]
    public void AnInputListenerRunsItsActionsOnThePlayerWhoPressesInItsZone()
    {
        GameObject root = Root("Lever", Vector2.zero);
        GameObject zone = new GameObject("Zone");
        zone.transform.SetParent(root.transform, false);
        // A 4-wide zone around the lever at the origin; the player placed at the origin stands
        // inside it.
        Zone(zone, 4f);
        InputListener input = zone.AddComponent<InputListener>();
        input.inputNeeded = MagicInputName.Jump;
        input.showIcon = false;
        Probe probe = NewProbe();
        root.AddComponent<ActionOnInputListener>().toDoOnPress = new GameAction[] { probe };
        Room.Activate(root);
        (Player pad, UserControllableSimple player) = PlayerAt(Vector2.zero);
        // Lets the zone register the player before the press.
        EngineLoop.Run(0.1f);

        pad.SetButton(JumpAction, true);
        EngineLoop.Run(0.1f);

        // The caller is the pressing player's UserControllableSimple, not the listener.
        Assert.Equal(new MonoBehaviour[] { player }, probe.callers);
    }

    [Fact]
    public void ActionsRunWhenThePlayerEntersAndLeavesTheirControllersRoom()
    {
        // RoomHandler.roomList is static, so it is cleared before the two rooms are added.
        RoomHandler.roomList.Clear();
        for (int i = 0; i < 2; i++)
        {
            GameObject room = new GameObject("Room" + i);
            // Rooms of 10x10 at x 0 and x 10; the shrine at (15, 5) is meant to lie in the second
            // room, and the player at (5, 5) starts outside it.
            room.transform.position = new Vector2(10f * i, 0f);
            room.AddComponent<RoomData>().mapSize = new Vector2Int(10, 10);
        }
        GameObject root = Root("Shrine", new Vector2(15f, 5f));
        root.AddComponent<RoomChangeDetector>();
        AddActionsOnPlayerEnterExitRoom onRoom = root.AddComponent<AddActionsOnPlayerEnterExitRoom>();
        Probe enter = NewProbe(), exit = NewProbe();
        onRoom.toDoOnEnter = new GameAction[] { null, enter };
        onRoom.toDoOnExit = new GameAction[] { exit };
        Room.Activate(root);
        UserControllableSimple player = PlayerAt(new Vector2(5f, 5f)).Item2;
        EngineLoop.Run(0.5f);
        // No enter while the player is in the other room.
        Assert.Empty(enter.callers);

        player.transform.position = new Vector2(15f, 5f);
        EngineLoop.Run(0.5f);
        Assert.Equal(new MonoBehaviour[] { onRoom }, enter.callers);
        Assert.Empty(exit.callers);

        player.transform.position = new Vector2(5f, 5f);
        EngineLoop.Run(0.5f);
        Assert.Equal(new MonoBehaviour[] { onRoom }, exit.callers);
    }

    [Fact]
    public void ActionsRunWhenTheControllerStartsAndStopsMoving()
    {
        GameObject root = Root("Cart", Vector2.zero);
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BaseControllerMovement move = root.AddComponent<BaseControllerMovement>();
        move.allData.DefaultData = Room.Data<ControllerMovementData>("Move");
        // maxSpeedX of 20 is above the requested 2.
        move.allData.DefaultData.maxSpeedX = 20f;
        OnMovementActionBehavior onMove = root.AddComponent<OnMovementActionBehavior>();
        Probe start = NewProbe(), stop = NewProbe();
        onMove.onStartMovementActions.Add(start);
        onMove.onStopMovementActions.Add(stop);
        Room.Activate(root);
        EngineLoop.Run(0.1f);

        // Movement is set once; the step after it fires start, and with no movement set for the
        // next step, the test expects stop then.
        move.SetMovement(new Vector2(2f, 0f));
        EngineLoop.Step();
        Assert.Equal(new MonoBehaviour[] { onMove }, start.callers);
        Assert.Empty(stop.callers);

        EngineLoop.Step();
        Assert.Equal(new MonoBehaviour[] { onMove }, stop.callers);
    }

    // A condition without flag holds and one without controller fails; only flagged conditions that hold are listed; null slots are passed over
    [Fact]
    public void ConditionsWithoutFlagOrControllerAndNullSlots()
    {
        GameObject root = Root("Chest", Vector2.zero);
        ActionsTest caller = root.AddComponent<ActionsTest>();
        MagicCustomController controller = Room.Activate(root);
        Flag held = Room.Flag("FLAG_HELD");
        controller.AddFlags(new List<Flag> { held });
        Probe free = NewProbe(), gated = NewProbe();
        ActionIfFlagGroup group = new ActionIfFlagGroup
        {
            allActions = new[] { new GameActionIfFlag { action = free }, null, new GameActionIfFlag { neededFlag = held }, new GameActionIfFlag { action = gated, neededFlag = held } }
        };

        // With a null controller nothing runs, not even the flagless action.
        group.DoAllIfPossible(null, caller);
        new GameActionIfFlag { action = free }.DoIfPossible(null, caller);
        Assert.Empty(free.callers);
        group.DoAllIfPossible(controller, caller);
        // With the controller, free has run once.
        Assert.Single(free.callers);
        List<GameAction> possible = new List<GameAction>();
        // The listed actions include gated but not the flagless free.
        group.GetAllPossibleActions(controller, ref possible);
        Assert.Contains(gated, possible);
        Assert.DoesNotContain(free, possible);

        // Execute skips the null and runs free once; on a null list it runs nothing, leaving 2
        // calls in all.
        new List<GameAction> { null, free }.Execute(caller);
        ((List<GameAction>)null).Execute(caller);
        Assert.Equal(2, free.callers.Count);
    }

    // A trigger zone passes over other tags, and bodies without a controller of an accepted type when it checks them
    [Fact]
    public void ATriggerZoneReactsOnlyToItsTagsAndAcceptedControllerTypes()
    {
        (TriggerActionList tagged, Probe taggedProbe) = TriggerZone(0f);
        (TriggerActionList typed, Probe typedProbe) = TriggerZone(10f);
        // The second zone also checks the controller type, looking for the controller in the
        // collider's parents.
        typed.checkControllerType = typed.getControllerInParent = true;
        typed.acceptedControllerType = new List<string> { "Enemy" };
        GameObject enemy = Root("Enemy", new Vector2(-4f, 10.5f));
        enemy.GetComponent<MagicCustomController>().controllerType = "Enemy";
        Room.Activate(enemy);
        // Tagged Enemy, this body crosses the Player-only zone at y 0 without counting.
        Body("Enemy", 0f);
        // Tagged Player but with no controller above it, so the typed zone passes it over.
        Body("Player", 10f);
        // SetParent keeps its world position at (-4, 10.5) under the Enemy controller, so this
        // body is accepted and gives the typed zone's single call.
        Body("Player", 10.5f).transform.SetParent(enemy.transform);

        EngineLoop.Run(0.5f);

        Assert.Empty(taggedProbe.callers);
        Assert.Equal(new MonoBehaviour[] { typed }, typedProbe.callers);
    }

    // A listener filtered by controller type reacts to the event sent by an enemy, not to the one sent by the player
    [Fact]
    public void AnEventListenerFilteredByControllerTypeReactsOnlyToThatType()
    {
        // The filter and both sends use this same index.
        const int eventIndex = 4107;
        Probe probe = NewProbe();
        EventListenerData data = Room.Data<EventListenerData>("Listener");
        EventListenerData.EventAndFilters filters = new EventListenerData.EventAndFilters { index = eventIndex, filterByControllerType = true, reactWithThis = new GameAction[] { probe } };
        filters.controllerTypeFilters.Add(CustomControllerType.Enemy);
        data.listenToThis = new[] { filters };
        MagicCustomController door = Room.Controller("Door", CustomControllerType.GPE, typeof(EventListenerBehavior));
        EventListenerBehavior listener = door.GetComponentInChildren<EventListenerBehavior>(true);
        listener.allData.DefaultData = data;
        door.gameObject.SetActive(true);
        EngineLoop.Step();

        // Sent first by a player controller and then by an enemy; only the enemy's send reaches
        // the probe.
        Magic.Helpers.EventManager.SendMessage(Room.Controller("Player", CustomControllerType.Player), eventIndex);
        Magic.Helpers.EventManager.SendMessage(Room.Controller("Enemy", CustomControllerType.Enemy), eventIndex);

        // The recorded caller is the EventListenerBehavior.
        Assert.Equal(new MonoBehaviour[] { listener }, probe.callers);
    }
}
