using System;
using System.Collections.Generic;
using System.Reflection;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRunEvents;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.StateMachine;
using Magic.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// Enemies' decisions, targeting, roaming, detection, surprise and spawning, in a room with a floor and a player
public class EnemyAITests : EngineTest
{
    const int Ground = 8;

    public EnemyAITests()
    {
        EngineLoop.FrameTime = 0.02f;
        LayerMask.SetLayerName(Ground, "Ground");
        Room.GameplaySettings();
        GameObject storyText = new GameObject("StoryText");
        storyText.SetActive(false);
        DialogTextUI text = storyText.AddComponent<DialogTextUI>();
        text.dialogCanvasGroup = storyText.AddComponent<CanvasGroup>();
        text.nextDialogIndicatorRef = storyText.AddComponent<Animator>();
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<ResourceLoader>();
        managers.AddComponent<DialogManagerUI>().storyTextPrefab = Room.Prefab(storyText);
        MagicGameRunManager run = managers.AddComponent<MagicGameRunManager>();
        run.endOfRunData = Room.Data<GameRunManagerData>("RunData");
        managers.SetActive(true);
        run.StartRun();
        Room.Camera();
        GameObject floor = new GameObject("Floor") { layer = Ground };
        floor.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    // A ground body as the game's prefabs hold it: movement, walls, u-turn, animation, health
    static GameObject Body(string name, string type, float x, params Type[] behaviors)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        root.transform.position = new Vector3(x, 0.1f, 0f);
        root.AddComponent<MagicCustomController>().controllerType = type;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BoxCollider2D physic = root.AddComponent<BoxCollider2D>();
        physic.size = new Vector2(0.8f, 1.6f);
        physic.offset = new Vector2(0f, 0.8f);
        GameObject feet = new GameObject("GroundCheck");
        feet.transform.SetParent(root.transform, false);
        CircleCollider2D feetCol = feet.AddComponent<CircleCollider2D>();
        feetCol.radius = 0.2f;
        feetCol.offset = new Vector2(0f, 0.1f);
        feetCol.isTrigger = true;
        GroundCheckData groundData = Room.Data<GroundCheckData>(name + "GroundCheck");
        groundData.groundLayer = 1 << Ground;
        feet.AddComponent<GroundCheck>().allData.DefaultData = groundData;
        root.AddComponent<ControllerAnimation>().Animator = root.AddComponent<Animator>();
        root.AddComponent<ClassicWallCheckController>();
        root.AddComponent<UturnHandler>().allData.DefaultData = Room.Data<UturnHandlerData>(name + "Uturn");
        GroundControllerMovementClassic move = root.AddComponent<GroundControllerMovementClassic>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { physic };
        ControllerMovementData moveData = Room.Data<ControllerMovementData>(name + "Move");
        moveData.maxSpeedX = moveData.maxSpeedY = 20f;
        moveData.speedXHandle.defaultValue = 3f;
        move.allData.DefaultData = moveData;
        move.allGroundData.DefaultData = Room.Data<GroundControllerMovementData>(name + "GroundMove");
        GenericHealthManagerData health = Room.Data<GenericHealthManagerData>(name + "Health");
        health.maxLifeHandle.defaultValue = 10f;
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = health;
        foreach (Type behavior in behaviors)
        {
            root.AddComponent(behavior);
        }
        return root;
    }

    // The references the prefab's inspector holds (the combat handler's Init, as the editor runs it, adds the decisions' links), then the object activated
    static MagicCustomController Activate(GameObject root)
    {
        MagicCustomController controller = root.GetComponent<MagicCustomController>();
        controller.GetAllMagicBehaviours();
        foreach (GenericCombatBehaviorHandler handler in root.GetComponentsInChildren<GenericCombatBehaviorHandler>(true))
        {
            handler.Init();
        }
        controller.GetAllMagicBehaviours();
        foreach (GenericCombatBehaviorHandler.GenericAttackDecisionLinker link in root.GetComponentsInChildren<GenericCombatBehaviorHandler.GenericAttackDecisionLinker>(true))
        {
            link.Init();
        }
        Component[] all = root.GetComponentsInChildren<Component>(true);
        foreach (MagicBehavior behavior in root.GetComponentsInChildren<MagicBehavior>(true))
        {
            for (Type type = behavior.GetType(); type != typeof(MagicBehavior); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if ((typeof(MagicBehavior).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Animator) || field.FieldType == typeof(Rigidbody2D)) && field.GetValue(behavior) == null)
                    {
                        field.SetValue(behavior, Array.Find(all, c => field.FieldType.IsInstanceOfType(c)));
                    }
                }
            }
        }
        controller.GetAllMagicBehaviours();
        root.SetActive(true);
        return controller;
    }

    static MagicCustomController Player(float x)
    {
        GameObject root = Body("Player", CustomControllerType.Player, x, typeof(UserControllableSimple));
        root.GetComponent<UserControllableSimple>().allData.DefaultData = Room.Data<UserControllableData>("User");
        return Activate(root);
    }

    static PlayerDetectorData Detection(float distance, float angle)
    {
        PlayerDetectorData data = Room.Data<PlayerDetectorData>("Detection");
        data.checkEvery = 0f;
        data.aggroDistance = data.looseDistance = distance;
        data.aggroAngle = data.looseAngle = angle;
        data.detectionType = PlayerDetectorData.DetectionType.OnlyAngle;
        return data;
    }

    // An enemy whose combat behavior roams, whose updater runs it once the detector sees a player
    static GameObject Enemy(float x, PlayerDetectorData detection, params Type[] behaviors)
    {
        List<Type> all = new List<Type> { typeof(StateMachine), typeof(PlayerDetectorBehavior), typeof(CombatBehaviorHandler), typeof(CombatBehaviorUpdater) };
        all.AddRange(behaviors);
        GameObject root = Body("Enemy", CustomControllerType.Enemy, x, all.ToArray());
        root.GetComponent<PlayerDetectorBehavior>().allData.DefaultData = detection;
        root.GetComponent<CombatBehaviorHandler>().allData.DefaultData = Room.Data<CombatBehaviorData>("Combat");
        root.GetComponent<UturnHandler>().allData.DefaultData.alwaysDirectFlip = true;
        StateMachine stateMachine = root.GetComponent<StateMachine>();
        stateMachine.allStates[0].stateMachine = stateMachine;
        foreach (string tag in new[] { "Idle", StateNames.Attack, "Flee", "Heal" })
        {
            stateMachine.allStates[0].childstatesID.Add(stateMachine.allStates.Count);
            stateMachine.allStates.Add(new EmptyState { tags = new List<string> { tag }, parentStateID = 0, stateMachine = stateMachine });
        }
        stateMachine.initialStateTag = "Idle";
        return root;
    }

    static ChangeStateDecision Decision(string state, int priority, params GenericCombatDecisionConditionData[] conditions)
    {
        return new ChangeStateDecision { stateToTransiTo = state, priority = priority, conditions = new List<GenericCombatDecisionConditionData>(conditions) };
    }

    static SimpleRangeConditionData InRange(float range)
    {
        SimpleRangeConditionData data = Room.Data<SimpleRangeConditionData>("Range");
        data.type = SimpleRangeConditionData.RangeType.CircleRange;
        data.range = range;
        return data;
    }

    static HealthConditionData Hurt(float ratio)
    {
        HealthConditionData data = Room.Data<HealthConditionData>("Health");
        data.target = HealthConditionData.TargetType.Me;
        data.check = HealthConditionData.CheckType.Under;
        data.lifeRatio = ratio;
        return data;
    }

    // An enemy that stands and chooses among its decisions once it sees the player
    static MagicCustomController Fighter(float cooldownBetweenDecisions, params GenericCombatBehaviorHandler.GenericAttackDecision[] decisions)
    {
        GameObject root = Enemy(0f, Detection(8f, 45f), typeof(StaticCombatBehaviour), typeof(TargetingHandler));
        root.GetComponent<StaticCombatBehaviour>().allData.DefaultData = Room.Data<StaticCombatBehaviourData>("Static");
        AttackDecisionList list = Room.Data<AttackDecisionList>("Decisions");
        list.cooldownBetweenDecisions = cooldownBetweenDecisions;
        list.possibleDecisions.AddRange(decisions);
        root.GetComponent<CombatBehaviorHandler>().allDecisions.DefaultData = list;
        return Activate(root);
    }

    [Fact]
    public void ADetectedPlayerSurprisesTheEnemyWhichThenRoams()
    {
        Player(4f);
        PlayerDetectorData detection = Detection(8f, 45f);
        detection.aggroDistanceIfBadAngle = 8f;
        GameObject root = Enemy(0f, detection, typeof(GroundRoamingHandler), typeof(SurprisedHandler));
        GroundRoamingData roaming = Room.Data<GroundRoamingData>("Roaming");
        roaming.roamingType = GroundRoamingData.RoamingType.WallToWall;
        roaming.overrideDistance = 3f;
        roaming.minMaxTimeWaitBetweenMoves = Vector2.zero;
        root.GetComponent<GroundRoamingHandler>().allData.DefaultData = roaming;
        SurprisedData surprised = Room.Data<SurprisedData>("Surprised");
        surprised.maxDuration = 0.3f;
        root.GetComponent<SurprisedHandler>().allData.DefaultData = surprised;
        MagicCustomController enemy = Activate(root);

        EngineLoop.Step();
        Assert.Equal(PlayerDetectorBehavior.State.AtLeastOne, enemy.GetComponent<PlayerDetectorBehavior>().CurrentState);
        Assert.False(enemy.GetComponent<SurprisedHandler>().IsSurpriseFinished());

        EngineLoop.Run(1f);
        Assert.True(Mathf.Abs(enemy.transform.position.x) > 1f);
        Assert.True(enemy.GetComponent<SurprisedHandler>().IsSurpriseFinished());
    }

    [Fact]
    public void AnEnemyChoosesToAttackAPlayerInRangeAndSwitchesState()
    {
        Player(2f);
        MagicCustomController enemy = Fighter(0f, Decision(StateNames.Attack, 3, InRange(3f)), Decision("Flee", 1, Hurt(0.5f)));
        StateMachine stateMachine = enemy.GetComponent<StateMachine>();
        EngineLoop.Step();
        Assert.True(stateMachine.IsStateActive("Idle"));

        EngineLoop.Step();
        Assert.True(stateMachine.IsStateActive(StateNames.Attack));
    }

    [Fact]
    public void AGetTargetDecisionTargetsTheMostHurtControllerInItsRadius()
    {
        Player(3f);
        Activate(Body("Ally", "Ally", 2f)).GetComponent<ClassicHealthManager>().ApplyDamage(7f);
        Activate(Body("Ally", "Ally", -2f)).GetComponent<ClassicHealthManager>().ApplyDamage(2f);
        Activate(Body("Ally", "Ally", 20f)).GetComponent<ClassicHealthManager>().ApplyDamage(9f);
        TargetingHandlerData targeting = Room.Data<TargetingHandlerData>("Targeting");
        TargetControllerInRadiusFindCondition inRadius = Room.Data<TargetControllerInRadiusFindCondition>("InRadius");
        inRadius.radius = 5f;
        targeting.findConditions = new List<TargetFindCondition> { inRadius, Room.Data<RemoveSelfFromTargetFindCondition>("RemoveSelf") };
        targeting.bestTargetChooser = Room.Data<HpTargetChooser>("LowestHp");
        MagicCustomController healer = Fighter(0f, new GetTargetDecision { targetData = targeting });

        EngineLoop.Run(0.1f);
        TargetingHandler handler = healer.GetComponentInChildren<TargetingHandler>();
        Assert.Equal(2f, handler.BestTarget.controllerTarget.transform.position.x);
        Assert.Equal(3, handler.CurrentTargets.Count);
    }

    [Fact]
    public void SpawnedEnemiesAreCountedAndTheWaveClearsWhenTheLastDies()
    {
        GameObject bat = Body("Bat", "Bat", 0f, typeof(SimpleDeathManager), typeof(DamageReceiver));
        bat.GetComponent<SimpleDeathManager>().allData.DefaultData = Room.Data<SimpleDeathManagerData>("BatDeath");
        DamageReceiver receiver = bat.GetComponent<DamageReceiver>();
        receiver.receiveDamageCol = bat.GetComponent<BoxCollider2D>();
        receiver.allToDoOnReceiveDamage.DefaultData = receiver.allToDoOnDeath.DefaultData = Room.Data<OnReceiveDamageActionGroup>("BatOnDamage");
        receiver.allToDoOnDeath.DefaultData.AllActions = new GameAction[0];
        bat.AddComponent<PooledObject>();
        bat.GetComponent<MagicCustomController>().pooled = bat.GetComponent<PooledObject>();
        Activate(bat);
        Addressables.Register("bat-guid", Room.Prefab(bat));
        GameObject nest = Body("Nest", CustomControllerType.Enemy, 0f, typeof(SpawnEnemiesBehavior), typeof(CountSpawnEnnemiesHandler));
        nest.GetComponent<SpawnEnemiesBehavior>().enemiesToSpawn = new[] { new SpawnEnemiesBehavior.EnemyToSpawn { asset = new MagicAsset("bat-guid"), toApply = new GameAction[0] } };
        nest.GetComponent<CountSpawnEnnemiesHandler>().lookProjectileInsteadOfSelf = false;
        MagicCustomController spawner = Activate(nest);
        SpawnEnemyAction spawn = Room.Data<SpawnEnemyAction>("SpawnBats");
        spawn.count = 2;
        spawn.spawnOffsets = new List<Vector2> { new Vector2(-2f, 0f), new Vector2(2f, 0f) };
        Flag cleared = Room.Flag("FLAG_WAVE_CLEARED");
        ActionsWhenNoEnemyOfTypeAction whenCleared = Room.Data<ActionsWhenNoEnemyOfTypeAction>("WhenCleared");
        whenCleared.controllerType = "Bat";
        AddFlagAction flag = Room.Data<AddFlagAction>("AddCleared");
        flag.flagsToAdd = Room.Flags(cleared);
        flag.addFlags = flag.applyOnCaller = true;
        whenCleared.toDo = new GameAction[] { flag };

        CountSpawnEnnemiesHandler count = spawner.GetComponentInChildren<CountSpawnEnnemiesHandler>();
        spawn.Action(count);
        whenCleared.Action(count);
        Assert.Equal(2, count.GetNbEnnemiesSpawned());
        List<MagicCustomController> bats = new List<MagicCustomController>();
        SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeWithTag("Bat", new List<string>(), new List<string>(), bats);
        Assert.Equal(new[] { -2f, 2f }, bats.ConvertAll(b => b.transform.position.x));

        bats[0].GetComponent<DamageReceiver>().OnTouch(null, 20f, default, null, null);
        EngineLoop.Run(1f);
        Assert.Equal(1, count.GetNbEnnemiesSpawned());
        Assert.False(spawner.ContainsFlag(cleared));
        bats[1].GetComponent<DamageReceiver>().OnTouch(null, 20f, default, null, null);
        EngineLoop.Run(1f);
        Assert.Equal(0, count.GetNbEnnemiesSpawned());
        Assert.True(spawner.ContainsFlag(cleared));
    }
}
