/*
 * Builds one test room in code: settings assets, Rewired actions and a player, the scene managers,
 * a layered camera rig, a floor, a player and an enemy. It then steps the engine until four
 * seconds of game time have passed, scripting the player's input by time and logging events and
 * periodic state. Each hierarchy is kept inactive while its components are added and wired, and is
 * activated only afterwards. The settings are registered and GameplayHandler.Instance is read
 * before any controller exists. For both controllers, LinkAsTheEditorDid fills empty references
 * before GetAllMagicBehaviours runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DefaultNamespace.General;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRunEvents;
using Magic.StateMachine;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
using Rewired;
using UnityEngine;

// The start: builds one small room as the game's scenes do, then drives the player through Rewired and prints what happens
public static class Program
{
    /// <summary>
    /// Layer numbers: Ground names the floor's layer and is also the bit of the ground check's mask
    /// (1 &lt;&lt; 8 = 256); the two controllers' layers decide their DamageReceiver collider type.
    /// </summary>
    const int Ground = 8, PlayerLayer = 9, EnemyLayer = 10;
    /// <summary>
    /// Action ids shared by the ReInput registration and by the loop's SetAxis and SetButton calls,
    /// so both must use the same values.
    /// </summary>
    internal const int HorizontalAction = 0, JumpAction = 1;

    /// <summary>
    /// Every asset made here gets a name, which the logs print, for example the movement data's
    /// name after the boots flag is added.
    /// </summary>
    static T Data<T>(string name) where T : ScriptableObject
    {
        T data = ScriptableObject.CreateInstance<T>();
        data.name = name;
        return data;
    }

    public static void Main()
    {
        EngineLoop.Reset();
        // The step length that the time windows in the loop are written against: a 0.1 s jump
        // window spans about five steps of 0.02 s.
        EngineLoop.FrameTime = 0.02f;
        LayerMask.SetLayerName(Ground, "Ground");
        LayerMask.SetLayerName(PlayerLayer, "Player");
        LayerMask.SetLayerName(EnemyLayer, "Enemy");

        // What the project's settings assets and Rewired's Input Manager hold
        MagicGameplayHandler settings = Data<MagicGameplayHandler>("GameplayHandler");
        settings.debugRenderFlag = Data<Flag>("FLAG_RENDER_DEBUG");
        settings.placeHolderRenderFlag = Data<Flag>("FLAG_RENDER_PLACEHOLDER");
        settings.finalRenderFlag = Data<Flag>("FLAG_RENDER_FINAL");
        // Registered under "GameplayHandler" before GameplayHandler.Instance is first read two
        // steps later.
        Resources.Register("GameplayHandler", settings);
        ReInput.AddAction(HorizontalAction, "Horizontal");
        ReInput.AddAction(JumpAction, "Jump");
        // The Rewired player whose Horizontal axis and Jump button the loop sets before every
        // step.
        Player input = ReInput.AddPlayer("Player0");
        // The game's boot loads its gameplay settings; movement reads them through InstanceNoGet
        _ = GameplayHandler.Instance;

        // The managers of the scene, and the player camera (it sets MainCamera.Cam)
        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<GlobalFlagsHandler>();
        managers.AddComponent<RegisterControllerHandler>();
        managers.AddComponent<TimeManager>();
        managers.AddComponent<LoadScheduler>();
        managers.AddComponent<ResourceLoader>();
        managers.AddComponent<CoroutineHandler>();
        managers.AddComponent<SpecialRules>();
        managers.AddComponent<LevelManager>();
        // The dialog box of the UI, made from its prefab
        GameObject storyText = new GameObject("StoryText");
        // Left inactive: it serves only as the prefab handed to DialogManagerUI.
        storyText.SetActive(false);
        DialogTextUI text = storyText.AddComponent<DialogTextUI>();
        text.dialogCanvasGroup = storyText.AddComponent<CanvasGroup>();
        text.nextDialogIndicatorRef = storyText.AddComponent<Animator>();
        managers.AddComponent<DialogManagerUI>().storyTextPrefab = storyText;
        managers.AddComponent<MagicInputHandlerHelper>();
        MagicGameRunManager run = managers.AddComponent<MagicGameRunManager>();
        run.endOfRunData = Data<GameRunManagerData>("GameRunData");
        managers.SetActive(true);
        // The camera rig as the game's scene holds it: the player camera over its zoom handlers, the fight zoom's
        // and the shake's handlers, then the camera that CameraSwitching blends; follow curves as its inspector holds them;
        // the camera reads the pause manager
        managers.AddComponent<PauseManager>();
        GameObject cameraRoot = new GameObject("PlayerCamera");
        cameraRoot.SetActive(false);
        // The rig starts one unit up and at z = -20, the same depth as CameraGlobalParameters'
        // normalZValue default.
        cameraRoot.transform.position = new Vector3(0f, 1f, -20f);
        ClassicPlayerCamera playerCamera = cameraRoot.AddComponent<ClassicPlayerCamera>();
        // Each handler is parented to the previous one: ZoomDezoom, MultiPlayerEffects,
        // CameraFrameZoom, FightCameraEffects, Shake, then Camera. Moving any layer therefore
        // carries every layer below it.
        playerCamera.zoomDezoomHandler = CameraHandler("ZoomDezoom", cameraRoot.transform);
        playerCamera.multiPlayerEffectsHandler = CameraHandler("MultiPlayerEffects", playerCamera.zoomDezoomHandler);
        playerCamera.cameraZoomHandler = CameraHandler("CameraFrameZoom", playerCamera.multiPlayerEffectsHandler);
        Transform fightEffects = CameraHandler("FightCameraEffects", playerCamera.cameraZoomHandler);
        Transform shake = CameraHandler("Shake", fightEffects);
        shake.gameObject.AddComponent<ShakeCam>().settings = Data<ShakeCamSettingData>("ShakeCamSettings");
        GameObject cameraObject = CameraHandler("Camera", shake).gameObject;
        playerCamera.cameraComp = cameraObject.AddComponent<Camera>();
        // One Camera serves as both the game camera and the playground camera.
        playerCamera.cameraCompPlayground = playerCamera.cameraComp;
        // CameraSwitching blends this innermost camera's own transform, below the shake and zoom
        // layers.
        cameraObject.AddComponent<CameraSwitching>().gameCamera = playerCamera.cameraComp;
        cameraRoot.AddComponent<FightZoom>().fightCameraEffectHandler = fightEffects.gameObject;
        playerCamera.allData.DefaultData = Data<ClassicPlayerCameraData>("PlayerCameraData");
        // Linear from (0, 0.2) to (1, 1): a normalized distance of 0.5 gives a speed factor of
        // 0.6.
        playerCamera.speedDependingOnDistX = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
        playerCamera.speedDependingOnDistY = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
        playerCamera.speedDependingOnDistZ = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
        cameraRoot.SetActive(true);

        // The room: a floor on the Ground layer
        GameObject floor = new GameObject("Floor") { layer = Ground };
        // The floor is 40 wide and 1 high, centred at y = -0.5, so its top is at y = 0 and it
        // spans x from -20 to 20.
        floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        // The same flag is coupled to the player's faster movement data in BuildPlayer and added
        // to the player at t = 2 s.
        Flag boots = Data<Flag>("FLAG_SPEED_BOOTS");
        MagicCustomController player = BuildPlayer(boots);
        MagicCustomController enemy = BuildEnemy();
        player.gameObject.SetActive(true);
        enemy.gameObject.SetActive(true);
        foreach (MagicCustomController c in new[] { player, enemy })
        {
            MagicCustomController who = c;
            // Looked up once per controller and captured by the log lambdas below.
            ClassicHealthManager health = c.GetSpecificBehaviorOrNull<ClassicHealthManager>();
            Log($"{who.Name} spawned at x={who.transform.position.x:0.00} with {health.CurrentLife}/{health.CurrentMaxLife} life");
            health.OnReceiveDamage += () => Log($"{who.Name} takes {health.LastDamageTaken} damage: life {health.CurrentLife}/{health.CurrentMaxLife}");
            who.GetSpecificBehaviorOrNull<DamageReceiver>().OnReceiveHit += col => Log($"{who.Name} is hit by {col.controller.Name}'s {col.name}");
            who.GetSpecificBehaviorOrNull<DeathManager>().OnDeath += death => Log($"{who.Name} dies");
        }

        GroundControllerMovementClassic move = player.GetSpecificBehaviorOrNull<GroundControllerMovementClassic>();
        GroundCheck groundCheck = player.GetComponentInChildren<GroundCheck>();
        MagicJumpHandler jump = player.GetSpecificBehaviorOrNull<MagicJumpHandler>();
        groundCheck.OnTouchGround += () => Log($"player lands at x={player.transform.position.x:0.00}");
        groundCheck.OnLeaveGround += () => Log($"player leaves the ground at y={player.transform.position.y:0.00}");

        // The menus start the run when the level is played
        run.StartRun();
        // The previous frame's jump state, so that only changes are logged.
        bool wasJumping = false;
        for (int frame = 0; Time.time < 4f; frame++)
        {
            float t = Time.time;
            // Full right input from 0.5 s up to 2.15 s, and zero otherwise, so the player walks,
            // keeps walking after the boots arrive, then stops.
            input.SetAxis(HorizontalAction, t >= 0.5f && t < 2.15f ? 1f : 0f);
            // Jump is held only from 1.2 s to 1.3 s, which is a few steps of 0.02 s.
            input.SetButton(JumpAction, t >= 1.2f && t < 1.3f);
            // The window is ±0.01 s around 2 s, narrower than one 0.02 s step, so at most one
            // frame adds the flag even if Time.time drifts by float error.
            if (Mathf.Abs(t - 2f) < 0.01f)
            {
                player.AddFlag(boots);
                // Reads speedX through the current movement data after the flag is added, and
                // prints that data's name to show which data was chosen.
                Log($"flag {boots.name} added to the player: speedX now {move.allData.CurrentData.speedXHandle.GetValue(player)} ({move.allData.CurrentData.name})");
            }
            EngineLoop.Step();
            // Compared after Step, so the log shows the state that this frame produced.
            if (jump.IsJumping != wasJumping)
            {
                wasJumping = jump.IsJumping;
                Log(wasJumping ? $"player jumps (jumps left {jump.AvailableJumps})" : $"player's jump ends at y={player.transform.position.y:0.00}");
            }
            // Fires on frame 0 and then every 25th frame, about every 0.5 s with 0.02 s steps.
            if (frame % 25 == 0)
            {
                Vector3 p = player.transform.position;
                Log($"player at ({p.x:0.00}, {p.y:0.00}) velocity ({move.Velocity.x:0.00}, {move.Velocity.y:0.00}) grounded={groundCheck.IsGrounded} camera x={playerCamera.GetPosition().x:0.00}");
            }
        }
        Log($"done: run timer {run.GetCurrentFormatedRunTimer()}");
    }

    static Transform CameraHandler(string name, Transform parent)
    {
        Transform handler = new GameObject(name).transform;
        // worldPositionStays false keeps the child's local pose at zero, so each handler starts
        // exactly on its parent.
        handler.SetParent(parent, false);
        return handler;
    }

    /// <summary>
    /// The time is padded to 5 characters with 2 decimals, so " 1.20s" and "10.00s" line up.
    /// </summary>
    static void Log(string line) => Console.WriteLine($"{Time.time,5:0.00}s {line}");

    // The references a prefab's inspector holds: each behavior's LinkAllDependencies found them in the editor,
    // where the prefab asset is active; in the inactive tree here, the searches without includeInactive find nothing
    static void LinkAsTheEditorDid(GameObject root)
    {
        // Includes inactive objects, because the whole tree is still inactive when this runs.
        Component[] all = root.GetComponentsInChildren<Component>(true);
        foreach (MagicBehavior behavior in root.GetComponentsInChildren<MagicBehavior>(true))
        {
            // Walks from the concrete type up to, but not including, MagicBehavior. DeclaredOnly
            // makes each level report only its own fields, so no field is visited twice.
            for (Type type = behavior.GetType(); type != typeof(MagicBehavior); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Only references of a MagicBehavior-derived type, a Rigidbody2D or an
                    // Animator are filled.
                    bool linked = typeof(MagicBehavior).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Rigidbody2D) || field.FieldType == typeof(Animator);
                    // Fields that are already assigned are kept, for example the Animator set on
                    // ControllerAnimation while building.
                    if (linked && field.GetValue(behavior) == null)
                    {
                        // Takes the first matching component in hierarchy order, or null if there
                        // is none; with several matches, the first always wins.
                        field.SetValue(behavior, Array.Find(all, c => field.FieldType.IsInstanceOfType(c)));
                    }
                }
            }
        }
    }

    // What every ground controller of the game carries: body, colliders, ground check, animation, walls, uturn, gravity, movement, health
    static MagicCustomController BuildGroundController(string name, int layer, string type, Vector2 position, float speed, float life)
    {
        GameObject root = new GameObject(name) { layer = layer };
        root.SetActive(false);
        root.transform.position = position;
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        controller.customControllerName = name;
        controller.controllerType = type;
        // The body's own gravity is off; the gravity data below sets customGravity to 12.
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;

        GameObject colliders = new GameObject("Colliders") { layer = layer };
        colliders.transform.SetParent(root.transform, false);
        BoxCollider2D physic = colliders.AddComponent<BoxCollider2D>();
        physic.size = new Vector2(0.8f, 1.6f);
        // The box is 0.8 by 1.6 and offset up by 0.8, so its bottom sits at the root's y and its
        // top at 1.6 above it.
        physic.offset = new Vector2(0f, 0.8f);

        GameObject feet = new GameObject("GroundCheck") { layer = layer };
        feet.transform.SetParent(root.transform, false);
        CircleCollider2D feetCol = feet.AddComponent<CircleCollider2D>();
        feetCol.radius = 0.2f;
        // A radius of 0.2 offset by 0.1 spans from -0.1 to 0.3 around the root, so it overlaps the
        // floor's top when the root stands at y = 0.
        feetCol.offset = new Vector2(0f, 0.1f);
        // A trigger senses the ground without pushing the body.
        feetCol.isTrigger = true;
        feet.AddComponent<OneWayColliderHandler>();
        GroundCheckData groundData = Data<GroundCheckData>(name + "GroundCheck");
        groundData.groundLayer = 1 << Ground;
        feet.AddComponent<GroundCheck>().allData.DefaultData = groundData;

        root.AddComponent<ControllerAnimation>().Animator = root.AddComponent<Animator>();
        root.AddComponent<PatternDetector>();
        root.AddComponent<RoomChangeDetector>();
        root.AddComponent<ClassicWallCheckController>();
        StateMachine stateMachine = root.AddComponent<StateMachine>();
        // Gives state 0 of the machine a reference back to it; BuildPlayer adds a child state
        // under this one.
        stateMachine.allStates[0].stateMachine = stateMachine;

        GravityHandlerData gravityData = Data<GravityHandlerData>(name + "Gravity");
        gravityData.customGravity = 12f;
        root.AddComponent<GenericGravityHandler>().allData.DefaultData = gravityData;
        root.AddComponent<UturnHandler>().allData.DefaultData = Data<UturnHandlerData>(name + "Uturn");
        GroundControllerMovementClassic move = root.AddComponent<GroundControllerMovementClassic>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { physic };
        move.allData.DefaultData = MoveData(name + "Move", speed);
        move.allGroundData.DefaultData = Data<GroundControllerMovementData>(name + "GroundMove");

        GenericHealthManagerData healthData = Data<GenericHealthManagerData>(name + "Health");
        // The starting max life: 30 for the player and 20 for the enemy.
        healthData.maxLifeHandle.defaultValue = life;
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = healthData;
        root.AddComponent<DeathManager>();
        DamageReceiver receiver = root.AddComponent<DamageReceiver>();
        receiver.receiveDamageCol = physic;
        OnReceiveDamageActionGroup onDamage = Data<OnReceiveDamageActionGroup>(name + "OnReceiveDamage");
        // An empty action group, used both on damage and on death.
        onDamage.AllActions = new GameAction[0];
        receiver.allToDoOnReceiveDamage.DefaultData = onDamage;
        receiver.allToDoOnDeath.DefaultData = onDamage;
        // colliderType is a private [SerializeField]: set as the inspector does
        typeof(DamageReceiver).GetField("colliderType", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(receiver, layer == PlayerLayer ? FightColliderIgnoreManager.ColType.Player : FightColliderIgnoreManager.ColType.Enemy);
        return controller;
    }

    static ControllerMovementData MoveData(string name, float speed)
    {
        ControllerMovementData data = Data<ControllerMovementData>(name);
        // Both speed caps are 20, well above the 5 and 8 walk speeds used here.
        data.maxSpeedX = 20f;
        data.maxSpeedY = 20f;
        data.speedXHandle.defaultValue = speed;
        return data;
    }

    static MagicCustomController BuildPlayer(Flag boots)
    {
        // The player spawns at (0, 1), one unit above the floor, with speed 5 and 30 life.
        MagicCustomController controller = BuildGroundController("Player", PlayerLayer, CustomControllerType.Player, new Vector2(0f, 1f), 5f, 30f);
        GameObject root = controller.gameObject;
        GroundControllerMovementClassic move = root.GetComponent<GroundControllerMovementClassic>();
        // Couples the boots flag with movement data of speed 8; the log at t = 2 s shows which
        // data becomes current.
        move.allData.flagToDataCouples = new[] { new ControllerMovement.ControllerMovementCouple { flag = boots, data = MoveData("PlayerMoveWithBoots", 8f) } };

        root.AddComponent<UserControllableSimple>().allData.DefaultData = Data<UserControllableData>("PlayerUser");
        root.AddComponent<MagicInputHandler>();
        root.AddComponent<MagicInputBuffer>().allData.DefaultData = Data<InputBufferData>("PlayerInputBuffer");
        StateMachine stateMachine = root.GetComponent<StateMachine>();
        stateMachine.initialStateTag = StateNames.NormalMovement;
        // The root state's child id 1 is the NormalMovementState added next at index 1. Its
        // parentStateID of 0 points back to the root, and initialStateTag selects it at start.
        stateMachine.allStates[0].childstatesID.Add(1);
        stateMachine.allStates.Add(new NormalMovementState { tags = new List<string> { StateNames.NormalMovement }, parentStateID = 0, stateMachine = stateMachine });

        ClassicJumpControllerData jumpData = Data<ClassicJumpControllerData>("PlayerJump");
        SimpleJump simpleJump = Data<SimpleJump>("PlayerSimpleJump");
        simpleJump.type = JumpControllerData.JumpType.Normal;
        // The jump uses a force of 3, lasts at least 0.4 s and has a force curve rising linearly
        // from 0 to 1 over the jump.
        simpleJump.jumpYForce = 3f;
        simpleJump.jumpMinimumDuration = 0.4f;
        simpleJump.jumpForceDuringTime = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        simpleJump.allSubBehaviors = new JumpSubBehavior[0];
        simpleJump.allActions = new GameAction[0];
        jumpData.allJumps = new[] { simpleJump };
        root.AddComponent<MagicJumpHandler>().allData.DefaultData = jumpData;

        // References must be filled before GetAllMagicBehaviours gathers the behaviors.
        LinkAsTheEditorDid(root);
        controller.GetAllMagicBehaviours();
        return controller;
    }

    // The enemy: a ground controller whose body hurts on contact (a FightCollider on its hitbox)
    static MagicCustomController BuildEnemy()
    {
        // The enemy stands on the floor at x = 9, with speed 2 and 20 life.
        MagicCustomController controller = BuildGroundController("Enemy", EnemyLayer, CustomControllerType.Enemy, new Vector2(9f, 0f), 2f, 20f);
        GameObject hitbox = new GameObject("Hitbox") { layer = EnemyLayer };
        hitbox.transform.SetParent(controller.transform, false);
        BoxCollider2D hitCol = hitbox.AddComponent<BoxCollider2D>();
        hitCol.size = new Vector2(1f, 1.4f);
        // The hitbox is 1 by 1.4, offset up by 0.8, so it covers from 0.1 to 1.5 above the enemy's
        // feet.
        hitCol.offset = new Vector2(0f, 0.8f);
        FightColliderData contact = Data<FightColliderData>("EnemyContactDamage");
        contact.colliderType = FightColliderIgnoreManager.ColType.Enemy;
        contact.overrideDamageFromFightComponent = true;
        // A contact deals 10 regardless of any fight component, so one hit takes the player from
        // 30 to 20 life. A cooldown of 0.5 s spaces repeated hits on the same target.
        contact.overridedDamageValue = 10f;
        contact.cooldownOnSameEnemy = 0.5f;
        contact.onApplyDamageActionGroup = Data<OnApplyDamageActionGroup>("EnemyOnApplyDamage");
        contact.onApplyDamageActionGroup.allActions = new GameAction[0];
        // The same empty action group serves for both damage and kill.
        contact.onKillActionGroup = contact.onApplyDamageActionGroup;
        hitbox.AddComponent<FightCollider>().allData.DefaultData = contact;

        LinkAsTheEditorDid(controller.gameObject);
        controller.GetAllMagicBehaviours();
        return controller;
    }
}
