using System;
using System.Collections.Generic;
using System.Reflection;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRunEvents;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.StateMachine;
using Magic.UI;
using Rewired;
using UnityEngine;

// What a scene of the game holds around its controllers, built as its prefabs would be
public static class Room
{
    // The layers of the ground and of the player
    public const int Ground = 8, PlayerLayer = 9;

    // The game's camera: the flags handler refreshes it. The tests do not film, so it does not update.
    public static ClassicPlayerCamera Camera()
    {
        GameObject cameraObject = new GameObject("Main Camera");
        // Inactive while its components are added, so the camera's Awake and OnEnable run only
        // once its camera component and data are set
        cameraObject.SetActive(false);
        ClassicPlayerCamera playerCamera = cameraObject.AddComponent<ClassicPlayerCamera>();
        playerCamera.cameraComp = cameraObject.AddComponent<UnityEngine.Camera>();
        playerCamera.allData.DefaultData = ScriptableObject.CreateInstance<ClassicPlayerCameraData>();
        cameraObject.SetActive(true);
        // Disabled after activation: it has woken up with its data but never runs its Update
        playerCamera.enabled = false;
        return playerCamera;
    }

    // The game's gameplay settings asset, in Resources as the project ships it, loaded as the game's boot does
    public static MagicGameplayHandler GameplaySettings()
    {
        MagicGameplayHandler settings = Data<MagicGameplayHandler>("GameplayHandler");
        settings.debugRenderFlag = Flag("FLAG_RENDER_DEBUG");
        settings.placeHolderRenderFlag = Flag("FLAG_RENDER_PLACEHOLDER");
        settings.finalRenderFlag = Flag("FLAG_RENDER_FINAL");
        // The flags are set before the settings are registered, so whoever reads them through the
        // registry sees them already filled
        Resources.Register("GameplayHandler", settings);
        // Read back through Instance, so the caller holds what the game's own code reads
        return (MagicGameplayHandler)GameplayHandler.Instance;
    }

    // The managers object of a scene: the game's managers that the scripts ask for
    public static GameObject Managers()
    {
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<GlobalFlagsHandler>();
        managers.AddComponent<RegisterControllerHandler>();
        managers.AddComponent<DelayableManager>();
        managers.AddComponent<CoroutineHandler>();
        managers.AddComponent<TimeManager>();
        managers.AddComponent<GlobalDataModifierManager>();
        managers.AddComponent<LoadScheduler>();
        managers.AddComponent<SpecialRules>();
        return managers;
    }

    // The dialog box's text prefab as the UI artists build it: typed text, scroll, the next-line indicator
    public static GameObject StoryTextPrefab()
    {
        GameObject text = new GameObject("StoryText");
        // Inactive while built, so DialogTextUI wakes only after its references are set; Prefab
        // activates it under the inactive holder
        text.SetActive(false);
        DialogTextUI ui = text.AddComponent<DialogTextUI>();
        ui.dialogCanvasGroup = text.AddComponent<CanvasGroup>();
        ui.textMeshProRef = text.AddComponent<TMPro.TMP_Text>();
        ui.testTextTyper = text.AddComponent<RedBlueGames.Tools.TextTyper.TextTyper>();
        ui.textScrollRect = text.AddComponent<UnityEngine.UI.ScrollRect>();
        GameObject next = new GameObject("Next");
        next.transform.SetParent(text.transform);
        ui.nextDialogIndicatorRef = next.AddComponent<Animator>();
        next.AddComponent<CanvasGroup>();
        return Prefab(text);
    }

    // Dialog lines of the texts given, each a localized term
    public static DialogLinesData DialogLines(params string[] texts)
    {
        DialogLinesData lines = Data<DialogLinesData>("Lines");
        foreach (string text in texts)
        {
            // Each term's English translation is its own text, so a localized line reads back the
            // text given
            I2.Loc.LocalizationManager.AddTerm(text, "English", text);
            DialogLine line = new DialogLine { line = text };
            line.speaker.speakerPortrait = new UnityEngine.AddressableAssets.AssetReferenceSprite("");
            lines.dialogLines.Add(line);
        }
        return lines;
    }

    // A controller prefab: its behaviors gathered as the editor does, then the object activated
    public static MagicCustomController Controller(string name, string controllerType, params Type[] behaviors)
    {
        GameObject root = new GameObject(name);
        // The root stays inactive here; callers activate it themselves or hand it to something
        // that does
        root.SetActive(false);
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        controller.controllerType = controllerType;
        foreach (Type behavior in behaviors)
        {
            // Each behavior on its own child named after its type, under the root whose behaviors
            // are gathered next
            GameObject child = new GameObject(behavior.Name);
            child.transform.SetParent(root.transform);
            child.AddComponent(behavior);
        }
        // Gathered while inactive, so the list is complete before any behavior wakes
        controller.GetAllMagicBehaviours();
        return controller;
    }

    // The references the prefab's inspector holds (linked in the editor, where the prefab is active): the behaviors', rigidbody's and animator's
    public static void LinkAsTheEditorDid(GameObject root)
    {
        // Taken once, inactive objects included; a field gets the first component of its type in
        // hierarchy order, or null if there is none
        Component[] all = root.GetComponentsInChildren<Component>(true);
        foreach (MagicBehavior behavior in root.GetComponentsInChildren<MagicBehavior>(true))
        {
            // From the concrete type up to MagicBehavior, DeclaredOnly at each level: each
            // inherited public field is seen once, at the class that declares it. Fields declared
            // on MagicBehavior itself are never linked
            for (Type type = behavior.GetType(); type != typeof(MagicBehavior); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Only these exact types besides behaviors: an Animator or Rigidbody2D field
                    // of another type stays as it is
                    bool linked = typeof(MagicBehavior).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Rigidbody2D) || field.FieldType == typeof(Animator);
                    // A reference already set is kept; only empty ones are filled
                    if (linked && field.GetValue(behavior) == null)
                    {
                        field.SetValue(behavior, Array.Find(all, c => field.FieldType.IsInstanceOfType(c)));
                    }
                }
            }
        }
    }

    // A prefab placed in the scene: every behavior and body reference of its behaviors linked, inherited ones too, then activated
    public static MagicCustomController Activate(GameObject root)
    {
        Component[] all = root.GetComponentsInChildren<Component>(true);
        foreach (MagicBehavior behavior in root.GetComponentsInChildren<MagicBehavior>(true))
        {
            // Without DeclaredOnly, the public fields inherited from every base are returned too,
            // MagicBehavior's own included
            foreach (FieldInfo field in behavior.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Any MonoBehaviour-typed field and Rigidbody2D are linked here; an Animator field
                // is not
                if ((typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Rigidbody2D)) && field.GetValue(behavior) == null)
                {
                    field.SetValue(behavior, Array.Find(all, c => field.FieldType.IsInstanceOfType(c)));
                }
            }
        }
        // The controller must sit on the root itself, or the next line throws
        MagicCustomController controller = root.GetComponent<MagicCustomController>();
        // Gathered after linking and before activation, so the behaviors wake with their
        // references and the controller with its list
        controller.GetAllMagicBehaviours();
        root.SetActive(true);
        return controller;
    }

    // A scene played through Rewired: its actions numbered in the order given (null leaves a number free), the first player, the managers with the input helper, the camera
    public static Player InputScene(params string[] actions)
    {
        // 0.02 s per step: 50 steps make one second, and EngineLoop.Run(0.3f) makes 15
        EngineLoop.FrameTime = 0.02f;
        // Named so that lookups of the "Ground" layer resolve to layer 8
        LayerMask.SetLayerName(Ground, "Ground");
        GameplaySettings();
        // Cleared first, so no action or player of an earlier test keeps its id
        ReInput.Clear();
        for (int i = 0; i < actions.Length; i++)
        {
            if (actions[i] != null)
            {
                // The action's id is its index: ("Horizontal", null, "Jump") gives Jump the id 2
                // and leaves 1 unused
                ReInput.AddAction(i, actions[i]);
            }
        }
        Player input = ReInput.AddPlayer("Player0");
        Managers().AddComponent<MagicInputHandlerHelper>();
        Camera();
        return input;
    }

    // The game's ground player prefab, inactive: body, colliders, ground check, animation, walls, gravity, u-turn, movement, health,
    // input, the state machine in NormalMovement and one simple jump. The caller adds its extras, links it and activates it
    public static MagicCustomController GroundPlayer(Vector2 position, params JumpSubBehavior[] subBehaviors)
    {
        GameObject root = new GameObject("Player") { layer = PlayerLayer };
        root.SetActive(false);
        root.transform.position = position;
        MagicCustomController player = root.AddComponent<MagicCustomController>();
        player.controllerType = CustomControllerType.Player;
        // No physics gravity: the gravity handler applies its own customGravity of 12 instead
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        GameObject colliders = new GameObject("Colliders") { layer = PlayerLayer, tag = "Player" };
        colliders.transform.SetParent(root.transform, false);
        BoxCollider2D physic = colliders.AddComponent<BoxCollider2D>();
        physic.size = new Vector2(0.8f, 1.6f);
        // Offset 0.8 on a height of 1.6: the box's bottom lies on the root's y, so the root's
        // position is the feet
        physic.offset = new Vector2(0f, 0.8f);
        GameObject feet = new GameObject("GroundCheck") { layer = PlayerLayer };
        feet.transform.SetParent(root.transform, false);
        CircleCollider2D feetCol = feet.AddComponent<CircleCollider2D>();
        feetCol.radius = 0.2f;
        // Radius 0.2 around y 0.1: the check covers from 0.1 below the feet to 0.3 above them
        feetCol.offset = new Vector2(0f, 0.1f);
        feetCol.isTrigger = true;
        GroundCheckData groundData = Data<GroundCheckData>("GroundCheck");
        // A mask, not a layer number: 1 << 8 is 256
        groundData.groundLayer = 1 << Ground;
        feet.AddComponent<GroundCheck>().allData.DefaultData = groundData;

        root.AddComponent<ControllerAnimation>().Animator = root.AddComponent<Animator>();
        root.AddComponent<PatternDetector>();
        root.AddComponent<ClassicWallCheckController>();
        GravityHandlerData gravityData = Data<GravityHandlerData>("Gravity");
        gravityData.customGravity = 12f;
        root.AddComponent<GenericGravityHandler>().allData.DefaultData = gravityData;
        root.AddComponent<UturnHandler>().allData.DefaultData = Data<UturnHandlerData>("Uturn");
        GroundControllerMovementClassic move = root.AddComponent<GroundControllerMovementClassic>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { physic };
        ControllerMovementData moveData = Data<ControllerMovementData>("Move");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        moveData.speedXHandle.defaultValue = 5f;
        move.allData.DefaultData = moveData;
        move.allGroundData.DefaultData = Data<GroundControllerMovementData>("GroundMove");
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = Data<GenericHealthManagerData>("Health");
        root.AddComponent<UserControllableSimple>().allData.DefaultData = Data<UserControllableData>("User");
        root.AddComponent<MagicInputHandler>();
        root.AddComponent<MagicInputBuffer>().allData.DefaultData = Data<InputBufferData>("InputBuffer");
        StateMachine stateMachine = root.AddComponent<StateMachine>();
        // Index 0 is the base state; AddState hangs each added state under it
        stateMachine.allStates[0].stateMachine = stateMachine;
        stateMachine.initialStateTag = StateNames.NormalMovement;
        AddState(stateMachine, new NormalMovementState(), StateNames.NormalMovement);
        ClassicJumpControllerData jumpData = Data<ClassicJumpControllerData>("Jump");
        jumpData.allJumps = new[] { Jump(JumpControllerData.JumpType.Normal, subBehaviors) };
        root.AddComponent<MagicJumpHandler>().allData.DefaultData = jumpData;
        return player;
    }

    // A child state of the base state, under the given tag
    public static void AddState(StateMachine stateMachine, State state, string tag)
    {
        state.tags = new List<string> { tag };
        state.parentStateID = 0;
        state.stateMachine = stateMachine;
        // The child's id is the index it takes once added, so it is read before the Add: with only
        // the base state, the first child gets 1
        stateMachine.allStates[0].childstatesID.Add(stateMachine.allStates.Count);
        stateMachine.allStates.Add(state);
    }

    // The player's jump of the given type, as its asset holds it
    public static SimpleJump Jump(JumpControllerData.JumpType type, params JumpSubBehavior[] subBehaviors)
    {
        // The data is named after its type, as "NormalJump"
        SimpleJump simpleJump = Data<SimpleJump>(type + "Jump");
        simpleJump.type = type;
        simpleJump.jumpYForce = 3f;
        simpleJump.jumpMinimumDuration = 0.4f;
        simpleJump.jumpForceDuringTime = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        simpleJump.allSubBehaviors = subBehaviors;
        // An empty array rather than null, so whatever runs the jump's actions has nothing to run
        simpleJump.allActions = new GameAction[0];
        return simpleJump;
    }

    // The managers of a game scene with the given more, the dialog box with its story-text prefab and the run manager with its data; the run not started yet
    public static MagicGameRunManager RunManagers(params Type[] more)
    {
        GameObject storyText = new GameObject("StoryText");
        // A story text inline with only the references the dialog box needs at start;
        // StoryTextPrefab builds the full one
        storyText.SetActive(false);
        DialogTextUI text = storyText.AddComponent<DialogTextUI>();
        text.dialogCanvasGroup = storyText.AddComponent<CanvasGroup>();
        text.nextDialogIndicatorRef = storyText.AddComponent<Animator>();
        Camera();
        GameplaySettings();
        GameObject managers = Managers();
        // Inactive while its managers are added, so all of them wake together on activation, after
        // the story prefab and the end-of-run data are set
        managers.SetActive(false);
        managers.AddComponent<ResourceLoader>();
        foreach (Type manager in more)
        {
            managers.AddComponent(manager);
        }
        managers.AddComponent<DialogManagerUI>().storyTextPrefab = Prefab(storyText);
        MagicGameRunManager run = managers.AddComponent<MagicGameRunManager>();
        run.endOfRunData = Data<GameRunManagerData>("RunData");
        managers.SetActive(true);
        return run;
    }

    // The same scene with the run started, as the menus do (damage, statuses and collectibles read the run)
    public static MagicGameRunManager StartedRun(params Type[] more)
    {
        MagicGameRunManager run = RunManagers(more);
        run.StartRun();
        return run;
    }

    // What takes damage on a controller's prefab: health of the given life, the simple death, the damage receiver on a box collider, linked to each other
    public static DamageReceiver Damageable(GameObject root, string name, float life)
    {
        ClassicHealthManager health = root.AddComponent<ClassicHealthManager>();
        health.allData.DefaultData = Data<GenericHealthManagerData>(name + "Health");
        // This data is the one created for this controller just above, so the life changes it
        // alone
        health.allData.DefaultData.maxLifeHandle.defaultValue = life;
        SimpleDeathManager death = root.AddComponent<SimpleDeathManager>();
        death.allData.DefaultData = Data<SimpleDeathManagerData>(name + "Death");
        // The same group serves on damage and on death; health, death and receiver are then linked
        // to each other in one tuple assignment
        DamageReceiver receiver = root.AddComponent<DamageReceiver>();
        receiver.receiveDamageCol = root.AddComponent<BoxCollider2D>();
        receiver.allToDoOnReceiveDamage.DefaultData = Data<OnReceiveDamageActionGroup>(name + "OnReceiveDamage");
        receiver.allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[0];
        receiver.allToDoOnDeath.DefaultData = receiver.allToDoOnReceiveDamage.DefaultData;
        (health.deathManager, death.healthManager, death.damageReceiver, receiver.healthManager) = (death, health, receiver, health);
        return receiver;
    }

    // A prefab asset: active itself, but kept under an inactive holder so that it does not run in the scene
    public static GameObject Prefab(GameObject root)
    {
        // Unity's null check: a holder destroyed with an earlier scene reads as missing and a new
        // one is made
        if (!prefabs)
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
        }
        root.transform.SetParent(prefabs.transform);
        // Active itself but under an inactive parent: it never wakes in the scene, while copies
        // made of it keep activeSelf true
        root.SetActive(true);
        return root;
    }

    private static GameObject prefabs;

    public static Flag Flag(string name)
    {
        Flag flag = ScriptableObject.CreateInstance<Flag>();
        flag.name = name;
        return flag;
    }

    public static T Data<T>(string name) where T : ScriptableObject
    {
        // A named instance in memory, not a saved asset
        T data = ScriptableObject.CreateInstance<T>();
        data.name = name;
        return data;
    }

    public static List<Flag> Flags(params Flag[] flags)
    {
        return new List<Flag>(flags);
    }
}
