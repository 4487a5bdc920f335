/*
 * Covers three areas driven through the engine loop: FX spawned from pooled prefabs and their
 * limits; controller animation (Animator parameters, overrides, sprite and Spine animation, IK
 * legs); and the player camera rig with its follow, room-shape offset, lock and shake. The
 * constructor sets up gameplay settings and managers with input and pause helpers, then builds the
 * camera rig, which every test reads through the camera field. Helpers build the pieces each test
 * needs: an FX prefab with its spawn action, an animated controller, a player assembled like its
 * prefab, and a tile room.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.RoomEditor;
using Magic.StateMachine;
using Rewired;
using Spine.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using Change = ControllerAnimation.ControllerAnimationParameterChange;

// FX spawned through the pools, the controllers' animation, and the player camera with its rig
public class FxAnimationCameraTests : EngineTest
{
    /// <summary>
    /// Runs before each test, so the managers and the camera rig are fresh in each.
    /// </summary>
    public FxAnimationCameraTests()
    {
        Room.GameplaySettings();
        GameObject managers = Room.Managers();
        managers.AddComponent<MagicInputHandlerHelper>();
        managers.AddComponent<PauseManager>();
        camera = CameraRig();
    }

    private readonly ClassicPlayerCamera camera;

    // An FX prefab released 0.3 s after its spawn, and the action that spawns it
    private static SpawnFxAction SpawnFx(string guid)
    {
        // The FX object is registered as a prefab under the given key, with empty scale and offset
        // dictionaries already set.
        CharacterFX fx = new GameObject(guid).AddComponent<CharacterFX>();
        fx.scales = new SerializableStringFloatDictionary();
        fx.offsets = new SerializableStringVector2Dictionary();
        fx.applyTimeDestroy = true;
        fx.timeBeforeDestroy = 0.3f;
        Addressables.Register(guid, Room.Prefab(fx.gameObject));
        SpawnFxAction spawn = ScriptableObject.CreateInstance<SpawnFxAction>();
        // The spawn action refers to the prefab only by the key it was registered under.
        spawn.fxToSpawn = new MagicAsset(guid);
        return spawn;
    }

    // A controller animated by the given animator controller
    private static T Animated<T>(RuntimeAnimatorController states) where T : ControllerAnimation
    {
        // The animator is added before the controller is activated, and GetAllMagicBehaviours runs
        // afterwards so the newly added animation component is among the collected behaviors.
        MagicCustomController controller = Room.Controller("Knight", "None");
        T anim = controller.gameObject.AddComponent<T>();
        anim.Animator = controller.gameObject.AddComponent<Animator>();
        anim.Animator.runtimeAnimatorController = states;
        controller.GetAllMagicBehaviours();
        return anim;
    }

    // A player as its prefab holds it: body, animation, movement, health, input and state machine, linked as the editor did
    private static UserControllableSimple Player(RuntimeAnimatorController animatorController = null, params Type[] behaviors)
    {
        // Input is reset and given one player, so no input player from an earlier test remains.
        ReInput.Clear();
        ReInput.AddPlayer("Player0");
        GameObject root = new GameObject("Player");
        // The root stays inactive while components are added, so none of them wakes before every
        // field is set and linked.
        root.SetActive(false);
        MagicCustomController player = root.AddComponent<MagicCustomController>();
        player.controllerType = CustomControllerType.Player;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        GameObject feet = new GameObject("GroundCheck");
        feet.transform.SetParent(root.transform, false);
        feet.AddComponent<GroundCheck>().allData.DefaultData = Room.Data<GroundCheckData>("GroundCheck");
        Animator animator = root.AddComponent<Animator>();
        animator.runtimeAnimatorController = animatorController;
        root.AddComponent<ControllerAnimation>().Animator = animator;
        root.AddComponent<PatternDetector>();
        root.AddComponent<UturnHandler>().allData.DefaultData = Room.Data<UturnHandlerData>("Uturn");
        GroundControllerMovementClassic move = root.AddComponent<GroundControllerMovementClassic>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { root.AddComponent<BoxCollider2D>() };
        move.allData.DefaultData = Room.Data<ControllerMovementData>("Move");
        move.allGroundData.DefaultData = Room.Data<GroundControllerMovementData>("GroundMove");
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = Room.Data<GenericHealthManagerData>("Health");
        UserControllableSimple user = root.AddComponent<UserControllableSimple>();
        user.allData.DefaultData = Room.Data<UserControllableData>("User");
        root.AddComponent<MagicInputHandler>();
        StateMachine stateMachine = root.AddComponent<StateMachine>();
        stateMachine.allStates[0].stateMachine = stateMachine;
        // Extra behaviors asked for by a test are added after the state machine and before
        // linking, so they are linked and collected like the rest.
        Array.ForEach(behaviors, behavior => root.AddComponent(behavior));
        Room.LinkAsTheEditorDid(root);
        // Behaviors are collected last, once every component is on the root.
        player.GetAllMagicBehaviours();
        return user;
    }

    // A room of 10x8 cells: a walled floor (row 0), ground over it (row 1), and the given extra ground cells
    private static RoomData Tiles(params Vector2Int[] ground)
    {
        RoomData room = new GameObject("Room").AddComponent<RoomData>();
        // With a wall at (x,0) and ground at (x,1) in every column, an extra cell such as (6,2)
        // raises the ground by one row in that column only.
        room.mapSize = new Vector2Int(10, 8);
        for (int x = 0; x < 10; x++)
        {
            room.GetGroundTileAtCoords(x, 0).type = TileType.Wall;
            room.GetGroundTileAtCoords(x, 1).type = TileType.Ground;
        }
        Array.ForEach(ground, cell => room.GetGroundTileAtCoords(cell).type = TileType.Ground);
        return room;
    }

    // The camera rig of the game's scene: the player camera over its zoom handlers, the fight zoom's and the shake's handlers, then the camera
    private static ClassicPlayerCamera CameraRig()
    {
        // The rig is built inactive at z -20 and enabled only at the end, once every handler, the
        // shake settings, the camera and the data are set.
        GameObject root = new GameObject("PlayerCamera");
        root.SetActive(false);
        root.transform.position = new Vector3(0f, 0f, -20f);
        ClassicPlayerCamera camera = root.AddComponent<ClassicPlayerCamera>();
        // Each handler is parented without keeping its world position, so the whole nested chain
        // sits at the root's position.
        Transform Handler(string name, Transform parent)
        {
            Transform handler = new GameObject(name).transform;
            handler.SetParent(parent, false);
            return handler;
        }
        camera.zoomDezoomHandler = Handler("ZoomDezoom", root.transform);
        camera.multiPlayerEffectsHandler = Handler("MultiPlayerEffects", camera.zoomDezoomHandler);
        camera.cameraZoomHandler = Handler("CameraFrameZoom", camera.multiPlayerEffectsHandler);
        Transform fightEffects = Handler("FightCameraEffects", camera.cameraZoomHandler);
        ShakeCam shake = Handler("Shake", fightEffects).gameObject.AddComponent<ShakeCam>();
        shake.settings = Room.Data<ShakeCamSettingData>("ShakeSettings");
        camera.cameraComp = Handler("Camera", shake.transform).gameObject.AddComponent<Camera>();
        // The same Camera serves as the playground camera and as the switching target.
        camera.cameraCompPlayground = camera.cameraComp;
        camera.cameraComp.gameObject.AddComponent<CameraSwitching>().gameCamera = camera.cameraComp;
        root.AddComponent<FightZoom>().fightCameraEffectHandler = fightEffects.gameObject;
        camera.allData.DefaultData = Room.Data<ClassicPlayerCameraData>("CameraData");
        // All three follow-speed curves run linearly from 0.2 at 0 to 1 at 1.
        camera.speedDependingOnDistX = camera.speedDependingOnDistY = camera.speedDependingOnDistZ = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
        root.SetActive(true);
        return camera;
    }

    #region FX
    [Fact]
    public void AnFxSpawnedThroughThePoolTakesItsOptionsOnPrePoolIsReleasedAfterItsTimeAndSpawnedAgain()
    {
        // With a release time of 0.3 s, the FX is still active after 0.2 s and released by 0.4 s.
        // The next spawn must take the same object back and place it at the caller's new position,
        // (2,1,0).
        SpawnFxAction spawn = SpawnFx("spark");
        Transform caller = new GameObject("Caller").transform;

        spawn.Action(caller);
        GameObject first = spawn.Instanciated;
        EngineLoop.Run(0.2f);
        Assert.True(first.activeSelf);
        EngineLoop.Run(0.2f);

        Assert.False(first.activeSelf);
        caller.position = new Vector3(2f, 1f, 0f);
        spawn.Action(caller);
        Assert.Same(first, spawn.Instanciated);
        Assert.True(first.activeSelf);
        Assert.Equal(new Vector3(2f, 1f, 0f), first.transform.position);
    }

    [Fact]
    public void TheFxLimitHoldsPerTypeUntilASpawnedFxIsReleased()
    {
        SpawnFxAction sparks = SpawnFx("spark"), smokes = SpawnFx("smoke");
        FXLimitManagerData limits = Room.Data<FXLimitManagerData>("FxLimits");
        // Only the spark has a limit, of one at a time; the smoke has none.
        limits.fxLimits.Add(new FXLimitManagerData.FXLimitData { fxAsset = sparks.fxToSpawn, maxSimultaneousLimit = 1 });
        new GameObject("FXLimitManager").AddComponent<FXLimitManager>().data = limits;
        Transform caller = new GameObject("Caller").transform;

        sparks.Action(caller);
        GameObject first = sparks.Instanciated;
        // Instanciated is cleared first, so the null read after the second spark spawn shows that
        // the limit stopped that spawn and is not a value left over.
        sparks.Instanciated = null;
        sparks.Action(caller);
        Assert.Null(sparks.Instanciated);
        smokes.Action(caller);
        GameObject firstSmoke = smokes.Instanciated;
        // With no limit on smoke, a second smoke is a new object while the first is still out.
        smokes.Action(caller);
        Assert.NotSame(firstSmoke, smokes.Instanciated);

        // After 0.4 s the first spark, released at 0.3 s, frees the limit, and the next spawn
        // takes the same object back.
        EngineLoop.Run(0.4f);
        sparks.Action(caller);
        Assert.Same(first, sparks.Instanciated);
    }

    [Fact]
    public void AnFxStartingOnTheGroundAndFollowingItTakesTheOffsetOfItsType()
    {
        UserControllableSimple player = Player();
        player.controller.gameObject.SetActive(true);
        GroundControllerMovement move = player.controller.GetSpecificBehaviorOrNull<GroundControllerMovement>();
        // The dust starts on the ground and follows; its offset for the type Land is one unit up,
        // so its height must be the movement's position plus 1.
        CharacterFX dust = new GameObject("Dust").AddComponent<CharacterFX>();
        (dust.overrideStartPosition, dust.startPosition, dust.follow) = (true, CharacterFX.StartPosition.OnGround, true);
        dust.offsets["Land"] = new Vector2(0f, 1f);

        dust.Activate("Land", move, null, move);

        Assert.Equal(move.GetPosition().y + 1f, dust.transform.position.y, 3);
    }
    #endregion

    #region Animation
    [Fact]
    public void ChangeAnimParametersSetsItsParameterOnEnteringAndLeavingItsOwnStateOnly()
    {
        // Attack is the only state carrying the behaviour, which sets Attacking true on entering
        // and false on leaving. The value is read in Run, in Attack and after going to Idle, and
        // must be false, true, false.
        RuntimeAnimatorController states = new RuntimeAnimatorController();
        states.AddParameter("Attacking", AnimatorControllerParameterType.Bool);
        states.AddState("Idle");
        states.AddState("Run");
        states.AddState("Attack");
        ChangeAnimParameters change = ScriptableObject.CreateInstance<ChangeAnimParameters>();
        Change Attacking(bool value) => new Change { parameterType = Change.ParamType.Bool, paramName = "Attacking", boolParam = value };
        change.ChangeOnEnter = new List<Change> { Attacking(true) };
        change.ChangeOnExit = new List<Change> { Attacking(false) };
        states.AddStateMachineBehaviour("Attack", change);
        ControllerAnimation anim = Animated<ControllerAnimation>(states);
        Animator animator = anim.Animator;
        anim.gameObject.SetActive(true);
        EngineLoop.Step();

        anim.PlayAnim("Run");
        bool inRun = animator.GetBool("Attacking");
        anim.PlayAnim("Attack");
        bool inAttack = animator.GetBool("Attacking");
        anim.PlayAnim("Idle");

        Assert.False(inRun);
        Assert.True(inAttack);
        Assert.False(animator.GetBool("Attacking"));
    }

    [Fact]
    public void APlayersAnimationOverrideIsAppliedToItsAnimatorAndTakenBackWhenItsOverridesAreReset()
    {
        // The dragon override maps idle to dragon_idle, and the player's animator runs that
        // override.
        AnimationClip idle = new AnimationClip { name = "idle" }, dragonIdle = new AnimationClip { name = "dragon_idle" }, tiredIdle = new AnimationClip { name = "tired_idle" };
        RuntimeAnimatorController states = new RuntimeAnimatorController();
        states.AddState("Idle", idle);
        AnimatorOverrideController dragon = new AnimatorOverrideController(states);
        dragon.ApplyOverrides(new[] { new KeyValuePair<AnimationClip, AnimationClip>(idle, dragonIdle) });
        PlayerOverrideAnimationManager overrides = new GameObject("PlayerOverrideAnimationManager").AddComponent<PlayerOverrideAnimationManager>();
        UserControllableSimple player = Player(dragon);
        player.gameObject.SetActive(true);
        EngineLoop.Step();
        Animator animator = player.anim.Animator;

        // Every entry of the list is tiredIdle, so whichever entry is applied for the player's
        // input id, the expected clip is the same.
        overrides.AddPlayerOverrideAnimation(player, idle, new List<AnimationClip> { tiredIdle, tiredIdle, tiredIdle, tiredIdle });
        overrides.AppplyOverrideAnimForIndex(player.PlayerInput.id);
        Assert.Same(tiredIdle, animator.GetCurrentAnimatorClipInfo(0)[0].clip);

        // The message sent here must take the player's override back, leaving the dragon
        // override's clip in the animator.
        EventManager.SendMessage(1);
        Assert.Same(dragonIdle, animator.GetCurrentAnimatorClipInfo(0)[0].clip);
    }

    // A sprite animation as its asset holds it: its name, one variant, its duration and sprites
    private static MagicAnimationDataList SpriteAnim(string name, WrapMode wrapMode, float duration, params Sprite[] sprites)
    {
        // Builds one SpriteAnimationData and a list named after the animation, holding it as its
        // only variant.
        SpriteAnimationData data = Room.Data<SpriteAnimationData>(name);
        data.wrapMode = wrapMode;
        data.animationDuration = duration;
        data.animationSprites = sprites;
        MagicAnimationDataList list = Room.Data<MagicAnimationDataList>(name + "List");
        list.animName = name;
        list.magicAnimationDatas.Add(data);
        return list;
    }

    [Fact]
    public void AQueuedSpriteAnimationPlaysWhenTheCurrentOneEnds()
    {
        Sprite opening = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero), opened = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        Sprite idle = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        MagicCustomController door = Room.Controller("Door", "None", typeof(MagicSpriteAnimation));
        MagicSpriteAnimation anim = door.GetComponentInChildren<MagicSpriteAnimation>(true);
        anim.gameObject.AddComponent<SpriteRenderer>();
        // Open plays once over 0.1 s through two sprites, and Idle loops one sprite. Open is the
        // default, so it is the one playing when Idle is queued after it.
        anim.spriteAnimation = new[] { SpriteAnim("Open", WrapMode.Once, 0.1f, opening, opened), SpriteAnim("Idle", WrapMode.Loop, 0.1f, idle) };
        anim.defaultAnimation = "Open";
        door.gameObject.SetActive(true);
        EngineLoop.Step();

        anim.PlayAfterCurrent("Idle");
        // 0.5 s is well past Open's 0.1 s, so the queued Idle must be showing and, being a looping
        // animation, still playing until stopped.
        EngineLoop.Run(0.5f);

        Assert.Same(idle, anim.spriteRenderer.sprite);
        Assert.True(anim.IsPlayingAnimation());
        anim.StopCurrentAnim();
        Assert.False(anim.IsPlayingAnimation());
    }

    // Before any frame has passed, the preview leaves the animation to the frames that follow
    [Fact]
    public void ASpriteAnimationPreviewedWithNoFrameTimeReturns()
    {
        Sprite opening = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        MagicCustomController door = Room.Controller("Door", "None", typeof(MagicSpriteAnimation));
        MagicSpriteAnimation anim = door.GetComponentInChildren<MagicSpriteAnimation>(true);
        anim.gameObject.AddComponent<SpriteRenderer>();
        anim.spriteAnimation = new[] { SpriteAnim("Open", WrapMode.Once, 0.1f, opening) };
        door.gameObject.SetActive(true);

        // The preview runs on a background thread so that, if it never returns, the test fails on
        // the one-second join instead of hanging; afterwards the animation must still count as
        // playing.
        System.Threading.Thread preview = new System.Threading.Thread(() => anim.PlayAnimationInEditor(anim.GetAnimByName("Open"))) { IsBackground = true };
        preview.Start();
        Assert.True(preview.Join(1000));
        Assert.True(anim.IsPlayingAnimation());
    }

    [Fact]
    public void ASpineControllerStartsItsSkeletonOnTheAnimatorsDefaultState()
    {
        // Idle, the state added first, loops while Run does not; track 0 of the skeleton must play
        // idle with its loop on.
        RuntimeAnimatorController states = new RuntimeAnimatorController();
        states.AddState("Idle", new AnimationClip { name = "idle", wrapMode = WrapMode.Loop });
        states.AddState("Run", new AnimationClip { name = "run" });
        SpineControllerAnimation anim = Animated<SpineControllerAnimation>(states);
        GameObject graphics = new GameObject("Graphics");
        graphics.transform.SetParent(anim.transform, false);
        anim.customAnimatorClassic = graphics.AddComponent<CustomAnimatorClassic>();
        anim.customAnimatorClassic.skeletonAnim = graphics.AddComponent<SkeletonAnimation>();
        anim.gameObject.SetActive(true);
        EngineLoop.Step();

        Spine.TrackEntry track = anim.customAnimatorClassic.skeletonAnim.AnimationState.Tracks.Items[0];
        Assert.Equal("idle", track.AnimationName);
        Assert.True(track.Loop);
    }

    [Fact]
    public void IkLegsStandOnTheRoomsGroundTilesAndTheVisualOverThem()
    {
        // Hips at x 2.5 and 6.5 stand 4 units up. With a flat zero leg curve, the back foot over
        // the ground row must come to y 2.5, and the front foot over the extra cell one unit
        // higher, at 3.5, while the visual keeps the bones' height of 4.
        Tiles(new Vector2Int(6, 2));
        UserControllableSimple player = Player(null, typeof(RoomChangeDetector), typeof(DeathManager), typeof(IkManager));
        IkManager ik = player.GetComponent<IkManager>();
        ik.allData.DefaultData = Room.Data<IkManagerData>("Ik");
        ik.allData.DefaultData.legTargetCurveY = AnimationCurve.Linear(0f, 0f, 1f, 0f);
        Transform Bone(string name, float x)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(player.transform, false);
            bone.localPosition = new Vector3(x, 4f, 0f);
            return bone;
        }
        ik.visualRoot = Bone("VisualRoot", 0f);
        ik.visual = Bone("Visual", 0f);
        // Reparented with its world position kept, the visual stays at height 4 under its root.
        ik.visual.SetParent(ik.visualRoot);
        ik.legs.Add(new IkManager.IKLeg { legOrigin = Bone("BackHip", 2.5f), target = Bone("BackFoot", 0f) });
        ik.legs.Add(new IkManager.IKLeg { legOrigin = Bone("FrontHip", 6.5f), target = Bone("FrontFoot", 0f) });
        player.gameObject.SetActive(true);
        EngineLoop.Run(0.1f);

        Assert.Equal(2.5f, ik.legs[0].target.position.y, 3);
        Assert.Equal(3.5f, ik.legs[1].target.position.y, 3);
        Assert.Equal(4f, ik.visual.position.y, 3);
    }
    #endregion

    #region Camera
    [Fact]
    public void TheCameraRigFollowsThePlayer()
    {
        UserControllableSimple player = Player();
        player.gameObject.SetActive(true);
        EngineLoop.Run(0.1f);

        // The player is moved by its transform after settling; one second later the camera's x
        // must be 6 to one decimal.
        player.transform.position = new Vector3(6f, 2f, 0f);
        EngineLoop.Run(1f);

        Assert.Equal(6f, camera.GetPosition().x, 1);
    }

    [Theory]
    [InlineData(false, 3.5f)]
    [InlineData(true, 0f)]
    public void ARoomWithAWalledFloorLiftsTheCameraOverThePlayerAtItsBottom(bool doorInFloor, float lift)
    {
        // With the full walled floor, the camera's vertical runtime offset must settle at 3.5.
        // Setting wall cell (4,0) to None, a door in the floor, gives 0. In both cases there must
        // be no horizontal offset.
        RoomData room = Tiles();
        if (doorInFloor)
        {
            room.GetGroundTileAtCoords(4, 0).type = TileType.None;
        }
        UserControllableSimple player = Player(null, typeof(RoomChangeDetector), typeof(CameraDependingOnRoomShapeBehavior));
        player.GetComponent<CameraDependingOnRoomShapeBehavior>().allData.DefaultData = Room.Data<CameraDependingOnRoomShapeData>("RoomShape");
        // Placed before activation, so the behavior first sees the player at (5.5,2); the 4 s run
        // gives the offset time to settle.
        player.transform.position = new Vector3(5.5f, 2f, 0f);
        player.gameObject.SetActive(true);
        EngineLoop.Run(4f);

        Assert.Equal(lift, camera.RuntimeOffset2.y, 1);
        Assert.Equal(0f, camera.RuntimeOffset2.x, 1);
    }

    [Fact]
    public void ALockMovesTheCameraToItsTargetWithItsFovThenGivesItBackToThePlayer()
    {
        UserControllableSimple player = Player();
        player.gameObject.SetActive(true);
        EngineLoop.Run(0.1f);
        // The lock target sits at the rig's own z of -20, and both lock and unlock take 0.5 s.
        LockCameraActivable lockCamera = new GameObject("Lock").AddComponent<LockCameraActivable>();
        lockCamera.target = new GameObject("LockTarget").transform;
        lockCamera.target.position = new Vector3(12f, 4f, -20f);
        lockCamera.changeFov = true;
        lockCamera.targetFOV = 40f;
        lockCamera.timeToLock = lockCamera.timeToUnLock = 0.5f;

        lockCamera.Activate();
        // 0.7 s is past the 0.5 s lock time: the camera must be exactly at the target, with a
        // field of view of 40 and its follow movement off. 1.5 s after unlocking, following is
        // back on, the field of view is back to 60 and the camera's x has returned to the player's
        // x of 0.
        EngineLoop.Run(0.7f);
        Vector3 locked = camera.GetPosition();
        float lockedFov = camera.DesiredFieldOfView;
        bool followedWhileLocked = camera.EnabledMovementBehavior;
        lockCamera.Deactivate();
        EngineLoop.Run(1.5f);

        Assert.Equal(new Vector3(12f, 4f, -20f), locked);
        Assert.Equal(40f, lockedFov, 1);
        Assert.False(followedWhileLocked);
        Assert.True(camera.EnabledMovementBehavior);
        Assert.Equal(60f, camera.DesiredFieldOfView, 1);
        Assert.Equal(0f, camera.GetPosition().x, 1);
    }

    [Fact]
    public void AShakeMovesTheCameraByItsStressAndDiesDown()
    {
        // Uses the shake built by the constructor's rig, reached through its static instance; the
        // chaos damping curve is a flat 0.9 over 0 to 2000.
        ShakeCam shake = ShakeCam.ShakeCamInstance;
        shake.settings.springFrequency = 1f;
        shake.settings.springDamping = 0.2f;
        shake.settings.chaosDampingIntensity = AnimationCurve.Linear(0f, 0.9f, 2000f, 0.9f);
        ShakeCamData hit = Room.Data<ShakeCamData>("Hit");
        hit.directionalStress = 20f;

        // A shake of stress 20 to the right must move the shake handler by more than 0.1 within
        // 0.1 s, then within 3 s fall below a tenth of that distance.
        shake.AddShake(hit, Vector3.right);
        EngineLoop.Run(0.1f);
        float shaken = shake.transform.localPosition.magnitude;
        EngineLoop.Run(3f);

        Assert.True(shaken > 0.1f);
        Assert.True(shake.transform.localPosition.magnitude < shaken * 0.1f);
    }
    #endregion

    // An FX following a body with a global offset and its height locked keeps its height while following the body across
    [Fact]
    public void AFollowerWithALockedAxisAndAGlobalOffsetHoldsThatAxis()
    {
        GameObject body = new GameObject("Body");
        GameObject fx = new GameObject("Fx");
        fx.transform.position = new Vector3(0f, 3f, 0f);
        FollowPosition_InGameOnly follow = fx.AddComponent<FollowPosition_InGameOnly>();
        follow.followThis = body.transform;
        follow.isYLocked = true;
        follow.globalOffset = new Vector3(0f, 1f, 0f);

        // The body moves to (2,0,0): the FX's x follows to 2, while y stays at its locked 3 and
        // the offset of 1 up is not added to it.
        body.transform.position = new Vector3(2f, 0f, 0f);
        EngineLoop.Run(0.5f);

        Assert.Equal(new Vector3(2f, 3f, 0f), fx.transform.position);
    }
}
