/*
 * Tests the player's input handling, its rooms and the tile grid. Scene builds a 20x10 room with a
 * floor and a ground player, then the tests drive input and step the engine loop. Scene stores the
 * input, player, jump handler, input handler and room in fields that the tests and helpers read
 * afterwards, so it must run first in each test. Helpers add blocks, trigger zones and a
 * pathfinding setup on top of it.
 */
using System;
using System.Reflection;
using Magic.NanoSystem;
using Magic.RoomEditor;
using Magic.StateMachine;
using Rewired;
using UnityEngine;
using Xunit;

public class RoomAndInputTests : EngineTest
{
    /// <summary>
    /// The three action ids line up with the names Horizontal, Vertical and Jump given to
    /// Room.InputScene.
    /// </summary>
    const int Ground = Room.Ground, HorizontalAction = 0, VerticalAction = 1, JumpAction = 2;

    private Player input;
    private MagicCustomController player;
    private MagicJumpHandler jump;
    private MagicInputHandler inputHandler;
    private RoomData room;

    // A room of 20x10 cells at the origin with its floor row, the player standing on it, built as the game's prefab is
    private void Scene(Vector2 start, Action<GameObject> configure = null)
    {
        input = Room.InputScene("Horizontal", "Vertical", "Jump");
        room = RoomAt("Room0", Vector2.zero);
        // Only row 0 is ground in the grid. The physical floor is a separate 60 by 1 block centred
        // at (10,0.5): it spans x -20 to 40 with its top at y 1, so the player can walk past
        // either room edge.
        for (int x = 0; x < 20; x++)
        {
            room.GetGroundTileAtCoords(x, 0).type = TileType.Ground;
        }
        Block("Floor", new Vector2(10f, 0.5f), new Vector2(60f, 1f));

        player = Room.GroundPlayer(start);
        GameObject root = player.gameObject;
        jump = root.GetComponent<MagicJumpHandler>();
        inputHandler = root.GetComponent<MagicInputHandler>();
        root.AddComponent<RoomChangeDetector>();
        root.GetComponent<ClassicWallCheckController>().allData.DefaultData = Room.Data<WallCheckData>("WallCheck");
        // The corner grab state and the configure hook's components are added before linking and
        // activation, so they are linked with the rest.
        Room.AddState(root.GetComponent<StateMachine>(), new GrabCornerState(), StateNames.GrabCorner);
        configure?.Invoke(root);
        Room.LinkAsTheEditorDid(root);
        player.GetAllMagicBehaviours();
        root.SetActive(true);
        // The 0.3 s run lets the player settle before the test acts; starts at y 1.1 are just
        // above the floor's top.
        EngineLoop.Run(0.3f);
    }

    private static RoomData RoomAt(string name, Vector2 position)
    {
        GameObject roomObject = new GameObject(name);
        roomObject.transform.position = position;
        RoomData data = roomObject.AddComponent<RoomData>();
        data.mapSize = new Vector2Int(20, 10);
        return data;
    }

    private static BoxCollider2D Box(GameObject owner, Vector2 offset, Vector2 size, bool trigger)
    {
        BoxCollider2D box = owner.AddComponent<BoxCollider2D>();
        box.offset = offset;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    private static GameObject Block(string name, Vector2 position, Vector2 size)
    {
        GameObject block = new GameObject(name) { layer = Ground };
        block.transform.position = position;
        return Box(block, Vector2.zero, size, false).gameObject;
    }

    // Holds jump for some frames, then steps on a few more; answers whether the player jumped meanwhile
    private bool PressJump(int frames, int thenFrames = 0)
    {
        bool jumped = false;
        // IsJumping is ORed in after each step, so a jump at any step counts; for example,
        // PressJump(0, 20) presses nothing and only watches 20 steps.
        for (int i = 0; i < frames + thenFrames; i++)
        {
            input.SetButton(JumpAction, i < frames);
            EngineLoop.Step();
            jumped |= jump.IsJumping;
        }
        // Released at the end so later input starts from an unpressed button.
        input.SetButton(JumpAction, false);
        return jumped;
    }

    // A zone that takes the jump press, once (as built by default)
    private InputListener Zone(bool onlyWorkOnce)
    {
        GameObject zone = new GameObject("Zone");
        // Set up inactive and enabled once configured. Its 4 by 4 trigger at (3,1) covers x 1 to
        // 5, so a player starting at x 3 is inside; the step lets it start.
        zone.SetActive(false);
        zone.transform.position = new Vector3(3f, 1f, 0f);
        Box(zone, Vector2.zero, new Vector2(4f, 4f), true);
        InputListener listener = zone.AddComponent<InputListener>();
        listener.inputNeeded = MagicInputName.Jump;
        listener.showIcon = false;
        listener.onlyWorkOnce = onlyWorkOnce;
        zone.SetActive(true);
        EngineLoop.Step();
        return listener;
    }

    [Fact]
    public void AnInputNeededZoneDisablesItsInputAndGivesItBack()
    {
        Scene(new Vector2(3f, 1.1f));
        InputListener zone = Zone(true);
        int pressed = 0;
        zone.toRunOnPress += user => pressed++;

        // The once-only zone takes the first press itself, so there is no jump and one press is
        // counted. 0.1 s later the jump works again and the zone does not count it.
        Assert.False(PressJump(3));
        Assert.Equal(1, pressed);
        EngineLoop.Run(0.1f);
        Assert.True(PressJump(3));
        Assert.Equal(1, pressed);
    }

    [Fact]
    public void TheInputBufferKeepsAJumpPressedInTheAirThenLetsItExpire()
    {
        Scene(new Vector2(3f, 11f));
        MagicInputBuffer buffer = player.GetComponent<MagicInputBuffer>();
        // Started at y 11, the player is in the air. The press stays as one buffered input for a
        // step and has expired after 0.4 s, by which time the player has not come down to y 2.
        PressJump(1);
        EngineLoop.Step();
        Assert.Equal(1, buffer.InputCount);
        EngineLoop.Run(0.4f);
        Assert.Equal(0, buffer.InputCount);
        Assert.True(player.transform.position.y > 2f);
    }

    [Fact]
    public void ARoomChangeIsDetectedAndTheControllerRegisteredByRoom()
    {
        // Room1 is the next 20-wide room at x 20, listed as close to Room0. Walking right for 1 s
        // from x 18 crosses into it, and the registration by room must move the player from Room0
        // to Room1.
        Scene(new Vector2(18f, 1.1f));
        RoomData next = RoomAt("Room1", new Vector2(20f, 0f));
        room.closeRooms.Add(next);
        RoomChangeDetector detector = player.GetComponent<RoomChangeDetector>();
        RoomData changedTo = null;
        detector.OnRoomChanged += r => changedTo = r;
        Assert.Equal(room, detector.myRoom);

        input.SetAxis(HorizontalAction, 1f);
        EngineLoop.Run(1f);
        Assert.Equal(next, changedTo);
        Assert.Equal(next, detector.myRoom);
        var byRoom = RegisterControllerHandler.singleton.controllerByRoomByType;
        Assert.Equal(1, byRoom[next][CustomControllerType.Player].Count);
        Assert.Equal(0, byRoom[room][CustomControllerType.Player].Count);
    }

    // A wall of three cells stands at x=6 on the floor; the room's edges are open (no wall cells at its border)
    private GridPathFidingBehavior PathScene(bool canFly, bool canClimbWalls, Vector2Int target)
    {
        GridPathFidingData pathData = Room.Data<GridPathFidingData>("Path");
        pathData.doUpdate = true;
        pathData.computeEvery = 0.1f;
        pathData.canFly = canFly;
        pathData.canClimbWalls = canClimbWalls;
        // The configure hook adds the grid, level and room-change-disabler managers, with grids
        // not generated, and the pathfinder before linking.
        Scene(new Vector2(1.5f, 1.1f), root =>
        {
            GameObject managers = GameObject.Find("Managers");
            managers.AddComponent<GridManager>().generateGrids = false;
            managers.AddComponent<DefaultNamespace.General.LevelManager>();
            managers.AddComponent<RoomChangeDisabler>();
            root.AddComponent<GridPathFidingBehavior>().allData.DefaultData = pathData;
        });
        // The target is set after the wall cells (6,1) to (6,3), and 0.3 s leaves time for several
        // of the 0.1 s recomputes.
        for (int y = 1; y < 4; y++)
        {
            room.GetGroundTileAtCoords(6, y).type = TileType.Ground;
        }
        GridPathFidingBehavior path = player.GetComponent<GridPathFidingBehavior>();
        path.Target = room.CellToWorld(target);
        EngineLoop.Run(0.3f);
        return path;
    }

    [Fact]
    public void APathIsFoundAroundAWallInARoomWithAnOpenEdge()
    {
        GridPathFidingBehavior path = PathScene(true, false, new Vector2Int(9, 1));
        // The path runs from the target at index 0 back to the current cell at the end; a flyer
        // must cross column 6 at row 4 or above.
        Assert.Equal(new Vector2Int(9, 1), path.FoundPath[0]);
        Assert.Equal(path.MyCurrentCell, path.FoundPath[path.FoundPath.Count - 1]);
        Assert.Contains(path.FoundPath, cell => cell.x == 6 && cell.y >= 4);
        Assert.DoesNotContain(path.FoundPath, cell => cell.x == 6 && cell.y < 4);
    }

    // A walled door at (19,1) of two cells: opening it clears its cells and wakes the controller kept in it
    [Fact]
    public void OpeningADoorClearsItsCellsAndEnablesTheControllerInIt()
    {
        Scene(new Vector2(3f, 1.1f));
        GameObject wall = Block("DoorWall", new Vector2(19.5f, 2f), new Vector2(1f, 2f));
        MagicCustomController guard = Room.Controller("Guard", CustomControllerType.Enemy, typeof(DoorCheckBehavior));
        // Size 2 facing right at (19,1) must clear (19,1) and (19,2): the door cell loses its
        // Ground flag and keeps Doors, and the wall cell above becomes None.
        RoomData.DoorDataAndPrefab door = new RoomData.DoorDataAndPrefab { cell = new Vector2Int(19, 1), orientation = Vector2Int.right, size = 2, wall = wall };
        door.objectsInDoor.Add(guard.gameObject);
        room.GetGroundTileAtCoords(19, 1).type = TileType.Ground | TileType.Doors;
        room.GetGroundTileAtCoords(19, 2).type = TileType.Wall;

        room.DisableDoorWall(door);
        // After a step the guard kept in the door must be active and the wall object inactive.
        room.EnableObjectsInDoor(door);
        EngineLoop.Step();
        Assert.False(wall.activeSelf);
        Assert.Equal(TileType.Doors, room.GetGroundTileAtCoords(19, 1).type);
        Assert.Equal(TileType.None, room.GetGroundTileAtCoords(19, 2).type);
        Assert.True(guard.gameObject.activeInHierarchy);
    }

    // A ledge two cells high at x=6..8; the corner trigger sits at its left side with its target on top
    [Fact]
    public void APlayerJumpingIntoACornerTriggerIsCarriedOntoTheLedge()
    {
        CornerTrigger_Data cornerData = Room.Data<CornerTrigger_Data>("Corner");
        cornerData.toCornerSpeed = 6f;
        cornerData.minDistTarget = 0.2f;
        cornerData.minTimeInJumpForCornerNormal = 0f;
        Scene(new Vector2(4f, 1.1f), root => root.AddComponent<CornerTriggerHandler>().allData.DefaultData = cornerData);
        // The ledge spans x 6 to 8 and y 1 to 3. The trigger covers x 5.3 to 5.9, and its target
        // sits at (6.3,3.1), just above the ledge top.
        Block("Ledge", new Vector2(7f, 2f), new Vector2(2f, 2f));
        GameObject corner = new GameObject("CornerTrigger");
        corner.transform.position = new Vector3(5.6f, 2f, 0f);
        Box(corner, Vector2.zero, new Vector2(0.6f, 1f), true);
        GameObject target = new GameObject("Target");
        target.transform.SetParent(corner.transform, false);
        target.transform.localPosition = new Vector3(0.7f, 1.1f, 0f);
        corner.AddComponent<CornerTrigger>().cornerTarget = target.transform;
        StateMachine states = player.GetComponent<StateMachine>();

        input.SetAxis(HorizontalAction, 1f);
        input.SetAxis(VerticalAction, 1f);
        input.SetButton(JumpAction, true);
        bool grabbed = false;
        // Up to 40 steps with right, up and jump held; the loop ends early once the grab has been
        // entered and left again.
        for (int i = 0; i < 40 && !(grabbed && !states.IsStateActive(StateNames.GrabCorner)); i++)
        {
            EngineLoop.Step();
            grabbed |= states.IsStateActive(StateNames.GrabCorner);
        }
        Assert.True(grabbed);
        Assert.True(states.IsStateActive(StateNames.NormalMovement));
        Assert.True(Vector2.Distance(player.transform.position, target.transform.position) < 0.3f);
        // After the grab, the player must be back in normal movement, within 0.3 of the target,
        // with its main collider enabled again.
        Assert.True(player.GetComponent<GroundControllerMovementClassic>().MainPhysicColComp.enabled);
    }

    // Rules: disabled inputs by type, buffer, room change, door cells, paths around walls

    // A zone that works more than once disables only its own input: the player walks out of it, and its exit gives the jump back
    [Fact]
    public void AZoneDisablesOnlyItsInputTypeAndItsExitGivesTheInputBack()
    {
        Scene(new Vector2(3f, 1.1f));
        Zone(false);
        // The trigger ends at x 5; 1 s of walking right takes the player past 5.5, out of the
        // zone, where the jump works.
        input.SetAxis(HorizontalAction, 1f);
        EngineLoop.Run(1f);
        input.SetAxis(HorizontalAction, 0f);
        Assert.True(player.transform.position.x > 5.5f);
        Assert.True(PressJump(3));
    }

    // Pressed while falling, the jump waits in the buffer and is made on landing
    [Fact]
    public void AJumpPressedShortlyBeforeLandingIsMadeOnLanding()
    {
        Scene(new Vector2(3f, 6.1f));
        // Started from y 6.1, the one-frame press in the air gives no jump, but the 20 released
        // steps that follow must end in one.
        Assert.False(PressJump(1));
        Assert.True(PressJump(0, 20));
    }

    // Out of every room the detector keeps the last room it was in
    [Fact]
    public void LeavingEveryRoomKeepsTheLastRoom()
    {
        Scene(new Vector2(1f, 1.1f));
        RoomChangeDetector detector = player.GetComponent<RoomChangeDetector>();
        // Room0 starts at x 0. Walking left from x 1 for 1 s on the wide floor takes the player
        // below x -1, where no room is found, yet the player stays in Room0 and is still counted
        // there.
        input.SetAxis(HorizontalAction, -1f);
        EngineLoop.Run(1f);
        Assert.True(player.transform.position.x < -1f);
        Assert.Null(RoomHandler.GetRoomFromPosition(player.transform.position));
        Assert.Equal(room, detector.myRoom);
        Assert.Equal(1, RegisterControllerHandler.singleton.controllerByRoomByType[room][CustomControllerType.Player].Count);
    }

    // A door facing up spans its cells to the right; its cells past the room's edge are skipped and the edge stays solid
    [Fact]
    public void ADoorAcrossTheRoomsEdgeClearsOnlyItsCellsInsideTheRoom()
    {
        Scene(new Vector2(3f, 1.1f));
        for (int x = 17; x < 20; x++)
        {
            room.GetGroundTileAtCoords(x, 9).type = TileType.Ground;
        }
        // Size 3 from (18,9) covers (18,9), (19,9) and (20,9), the last outside the 20-wide room.
        // A null door is passed as well, and the cells must then read as the first call left them.
        room.DisableDoorWall(new RoomData.DoorDataAndPrefab { cell = new Vector2Int(18, 9), orientation = Vector2Int.up, size = 3 });
        room.DisableDoorWall(null);
        Assert.Equal(TileType.Ground, room.GetGroundTileAtCoords(17, 9).type);
        Assert.Equal(TileType.None, room.GetGroundTileAtCoords(18, 9).type);
        Assert.Equal(TileType.None, room.GetGroundTileAtCoords(19, 9).type);
        Assert.True(room.IsAnyGround(room.GetGroundTileAtCoords(20, 9)));
    }

    // A walker climbs the wall only if it can climb walls; a target inside the ground is never sought
    [Theory]
    [InlineData(true, 9, 1, true)]
    [InlineData(false, 9, 1, false)]
    [InlineData(true, 6, 2, false)]
    public void AWalkerFindsAPathOverAWallOnlyByClimbingIt(bool canClimbWalls, int targetX, int targetY, bool found)
    {
        GridPathFidingBehavior path = PathScene(false, canClimbWalls, new Vector2Int(targetX, targetY));
        // A climber reaches (9,1), a walker that cannot climb finds nothing, and a target inside
        // the wall gives no path. In every case the private pool of tested cells, read by
        // reflection, must have none left in use.
        Assert.Equal(found, path.FoundPath.Count > 0);
        Assert.DoesNotContain(path.FoundPath, cell => cell.x == 6 && cell.y < 4);
        var pool = (ClassPool<GridPathFidingBehavior.CellToTest>)typeof(GridPathFidingBehavior).GetField("cellToTestPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(path);
        Assert.Empty(pool.used);
    }

    // A bridge sets two cells when it wakes, one of them a platform of the level already: going away, it clears only its own
    [Fact]
    public void ABridgeSetsItsTilesWhenEnabledAndClearsOnlyThoseWhenDisabled()
    {
        Scene(new Vector2(3f, 1.1f));
        room.GetGroundTileAtCoords(10, 3).type = TileType.Plateformer;
        SetTileOnEnableData data = Room.Data<SetTileOnEnableData>("Bridge");
        // The offsets zero and right cover (10,3) and (11,3); (10,3) is a platform before the
        // bridge wakes, so on disabling only (11,3) goes back to None.
        data.allPositionsToSet = new[] { Vector2Int.zero, Vector2Int.right };
        GameObject bridge = new GameObject("Bridge");
        bridge.SetActive(false);
        bridge.transform.position = room.CellToWorld(new Vector2Int(10, 3));
        bridge.AddComponent<MagicCustomController>();
        bridge.AddComponent<RoomChangeDetector>();
        bridge.AddComponent<ChangeTileTypeBehavior>();
        bridge.AddComponent<SetTileOnEnable>().allData.DefaultData = data;
        Room.Activate(bridge);
        EngineLoop.Run(0.3f);
        Assert.Equal(TileType.Plateformer, room.GetGroundTileAtCoords(11, 3).type);

        bridge.SetActive(false);
        Assert.Equal(TileType.None, room.GetGroundTileAtCoords(11, 3).type);
        Assert.Equal(TileType.Plateformer, room.GetGroundTileAtCoords(10, 3).type);
    }
}
