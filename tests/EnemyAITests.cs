/*
 * Tests of enemy behaviour: detection, surprise, roaming, decisions and their priorities and
 * cooldowns, targeting, healing and spawning. Each test runs in a room with a 60-unit floor and a
 * started run, set up by the constructor. Body builds a ground controller with 10 maximum life.
 * Enemy adds a state machine with Idle, Attack, Flee and Heal children, plus a detector and a
 * combat handler. Fighter adds a static combat behaviour and a decision list. Activate gathers the
 * behaviours, runs the combat handler's Init, links references and only then activates the object.
 * The tests then step the engine loop and read states, targets, counts, flags and positions.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.StateMachine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// Enemies' decisions, targeting, roaming, detection, surprise and spawning, in a room with a floor and a player
public class EnemyAITests : EngineTest
{
    /// <summary>
    /// Layer 8 is named "Ground". The floor sits on it and every ground check masks it.
    /// </summary>
    const int Ground = 8;

    public EnemyAITests()
    {
        // A fixed 0.02 s step means the timed checks below fall on the same frames every run.
        EngineLoop.FrameTime = 0.02f;
        LayerMask.SetLayerName(Ground, "Ground");
        Room.StartedRun();
        GameObject floor = new GameObject("Floor") { layer = Ground };
        // A 60 × 1 box centred at y = −0.5 spans x from −30 to 30, with its top at y = 0.
        floor.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    // A ground body as the game's prefabs hold it: movement, walls, u-turn, animation, health
    static GameObject Body(string name, string type, float x, params Type[] behaviors)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        // Bodies start 0.1 above the floor's top, so the ground check below overlaps the floor.
        root.transform.position = new Vector3(x, 0.1f, 0f);
        root.AddComponent<MagicCustomController>().controllerType = type;
        // Gravity is off, so bodies stay at their set height. Movement comes only from their own
        // behaviours.
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BoxCollider2D physic = root.AddComponent<BoxCollider2D>();
        physic.size = new Vector2(0.8f, 1.6f);
        // The 1.6-high box is raised by 0.8, so its bottom meets the root's position at the feet.
        // It spans y 0.1 to 1.7.
        physic.offset = new Vector2(0f, 0.8f);
        GameObject feet = new GameObject("GroundCheck");
        feet.transform.SetParent(root.transform, false);
        CircleCollider2D feetCol = feet.AddComponent<CircleCollider2D>();
        feetCol.radius = 0.2f;
        // The feet circle is centred 0.1 above the root, at world y 0.2, with radius 0.2. It
        // reaches down to y 0.0, the floor's top.
        feetCol.offset = new Vector2(0f, 0.1f);
        feetCol.isTrigger = true;
        GroundCheckData groundData = Room.Data<GroundCheckData>(name + "GroundCheck");
        // 1 << 8 = 256 masks only the Ground layer.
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
        // All bodies have 10 maximum life. A 7-point hit leaves 3, a ratio of 0.3, and a 6-point
        // hit leaves 0.4, under Hurt(0.5).
        health.maxLifeHandle.defaultValue = 10f;
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = health;
        // Extra behaviours are added while the root is still inactive, before Activate gathers
        // them.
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
        // The first gather lets Init see the existing behaviours. The second picks up what Init
        // added.
        controller.GetAllMagicBehaviours();
        // The null-conditional skips Init on bodies without a combat handler, such as players,
        // allies and bats.
        root.GetComponent<CombatBehaviorHandler>()?.Init();
        controller.GetAllMagicBehaviours();
        Room.LinkAsTheEditorDid(root);
        // Activation comes last, so every behaviour wakes with its references already linked.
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
        // The aggro and loose values are equal, so the same 8-unit and 45° bounds decide both
        // gaining and losing the player.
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
        // State 0 is the root. Each added child gets the current count as its ID, so Idle, Attack,
        // Flee and Heal become 1 to 4.
        stateMachine.allStates[0].stateMachine = stateMachine;
        foreach (string tag in new[] { "Idle", StateNames.Attack, "Flee", "Heal" })
        {
            stateMachine.allStates[0].childstatesID.Add(stateMachine.allStates.Count);
            stateMachine.allStates.Add(new EmptyState { tags = new List<string> { tag }, parentStateID = 0, stateMachine = stateMachine });
        }
        // The machine starts in Idle, which is why the first step of the attack test still shows
        // Idle.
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
    static GameObject Fighter(float cooldownBetweenDecisions, params GenericCombatBehaviorHandler.GenericAttackDecision[] decisions)
    {
        // Fighters stand at x = 0 and see up to 8 units within 45°. The player placements below
        // are read against that.
        GameObject root = Enemy(0f, Detection(8f, 45f), typeof(StaticCombatBehaviour), typeof(TargetingHandler));
        root.GetComponent<StaticCombatBehaviour>().allData.DefaultData = Room.Data<StaticCombatBehaviourData>("Static");
        AttackDecisionList list = Room.Data<AttackDecisionList>("Decisions");
        list.cooldownBetweenDecisions = cooldownBetweenDecisions;
        list.possibleDecisions.AddRange(decisions);
        root.GetComponent<CombatBehaviorHandler>().allDecisions.DefaultData = list;
        return root;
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
        // A zero wait range lets the enemy roam without pausing, so after 1 s it has moved more
        // than 1 unit from x = 0.
        roaming.minMaxTimeWaitBetweenMoves = Vector2.zero;
        root.GetComponent<GroundRoamingHandler>().allData.DefaultData = roaming;
        SurprisedData surprised = Room.Data<SurprisedData>("Surprised");
        // The 0.3 s surprise has finished by the 1 s check.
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
        // The player at x = 2 is inside the 3-unit range, so Attack (priority 3) applies. Flee
        // (priority 1) does not, as the enemy is at full life.
        MagicCustomController enemy = Activate(Fighter(0f, Decision(StateNames.Attack, 3, InRange(3f)), Decision("Flee", 1, Hurt(0.5f))));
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
        // After this hit the ally at x = 2 has 3 of 10 life, the ally at −2 has 8, and the one at
        // 20 has 1.
        Activate(Body("Ally", "Ally", 2f)).GetComponent<ClassicHealthManager>().ApplyDamage(7f);
        Activate(Body("Ally", "Ally", -2f)).GetComponent<ClassicHealthManager>().ApplyDamage(2f);
        Activate(Body("Ally", "Ally", 20f)).GetComponent<ClassicHealthManager>().ApplyDamage(9f);
        TargetingHandlerData targeting = Room.Data<TargetingHandlerData>("Targeting");
        TargetControllerInRadiusFindCondition inRadius = Room.Data<TargetControllerInRadiusFindCondition>("InRadius");
        // A 5-unit radius around the healer at x = 0 keeps the player at 3 and the allies at 2 and
        // −2, so 3 targets. RemoveSelf drops the healer itself. The ally at 20 is outside, though
        // it has the lowest life.
        inRadius.radius = 5f;
        targeting.findConditions = new List<TargetFindCondition> { inRadius, Room.Data<RemoveSelfFromTargetFindCondition>("RemoveSelf") };
        targeting.bestTargetChooser = Room.Data<HpTargetChooser>("LowestHp");
        MagicCustomController healer = Activate(Fighter(0f, new GetTargetDecision { targetData = targeting }));

        EngineLoop.Run(0.1f);
        TargetingHandler handler = healer.GetComponentInChildren<TargetingHandler>();
        // Among the 3 targets, the ally at x = 2 has the least life (3), so it is the best target.
        Assert.Equal(2f, handler.BestTarget.controllerTarget.transform.position.x);
        Assert.Equal(3, handler.CurrentTargets.Count);
    }

    // A nest that spawns bats from the pool and counts them, and the action that makes it spawn
    static CountSpawnEnnemiesHandler Nest(SpawnEnemyAction spawn, int actionSlots = 0)
    {
        GameObject bat = Body("Bat", "Bat", 0f, typeof(SimpleDeathManager), typeof(DamageReceiver));
        bat.GetComponent<SimpleDeathManager>().allData.DefaultData = Room.Data<SimpleDeathManagerData>("BatDeath");
        DamageReceiver receiver = bat.GetComponent<DamageReceiver>();
        receiver.receiveDamageCol = bat.GetComponent<BoxCollider2D>();
        // Both the damage and the death groups point at the same asset. Emptying its actions on
        // the next line therefore empties both.
        receiver.allToDoOnReceiveDamage.DefaultData = receiver.allToDoOnDeath.DefaultData = Room.Data<OnReceiveDamageActionGroup>("BatOnDamage");
        receiver.allToDoOnDeath.DefaultData.AllActions = new GameAction[0];
        bat.GetComponent<MagicCustomController>().pooled = bat.AddComponent<PooledObject>();
        Activate(bat);
        Addressables.Register("bat-guid", Room.Prefab(bat));
        GameObject nest = Body("Nest", CustomControllerType.Enemy, 0f, typeof(SpawnEnemiesBehavior), typeof(CountSpawnEnnemiesHandler));
        // new GameAction[actionSlots] holds that many null entries. This is the empty-slot case
        // the next-to-last test checks.
        nest.GetComponent<SpawnEnemiesBehavior>().enemiesToSpawn = new[] { new SpawnEnemiesBehavior.EnemyToSpawn { asset = new MagicAsset("bat-guid"), toApply = new GameAction[actionSlots] } };
        nest.GetComponent<CountSpawnEnnemiesHandler>().lookProjectileInsteadOfSelf = false;
        CountSpawnEnnemiesHandler count = Activate(nest).GetComponentInChildren<CountSpawnEnnemiesHandler>();
        // The spawn action runs at once, with the count handler as its caller, so the bats exist
        // when Nest returns.
        spawn.Action(count);
        return count;
    }

    static List<MagicCustomController> Bats()
    {
        List<MagicCustomController> bats = new List<MagicCustomController>();
        // The empty lists put no tag filter on the lookup, so every registered controller of type
        // "Bat" is returned.
        SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeWithTag("Bat", new List<string>(), new List<string>(), bats);
        return bats;
    }

    [Fact]
    public void SpawnedEnemiesAreCountedAndTheWaveClearsWhenTheLastDies()
    {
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

        CountSpawnEnnemiesHandler count = Nest(spawn);
        MagicCustomController spawner = count.controller;
        // This runs with the count handler as caller. The AddFlagAction's applyOnCaller leads to
        // the flag being checked on the spawner's controller.
        whenCleared.Action(count);
        Assert.Equal(2, count.GetNbEnnemiesSpawned());
        List<MagicCustomController> bats = Bats();
        // The nest sits at x = 0, so the offsets (−2, 0) and (2, 0) place the bats at −2 and 2.
        Assert.Equal(new[] { -2f, 2f }, bats.ConvertAll(b => b.transform.position.x));

        // 20 damage is more than the bat's 10 maximum life. After the second bat dies, the count
        // reaches 0 and the cleared flag is set.
        bats[0].GetComponent<DamageReceiver>().OnTouch(null, 20f, default, null, null);
        EngineLoop.Run(1f);
        Assert.Equal(1, count.GetNbEnnemiesSpawned());
        Assert.False(spawner.ContainsFlag(cleared));
        bats[1].GetComponent<DamageReceiver>().OnTouch(null, 20f, default, null, null);
        EngineLoop.Run(1f);
        Assert.Equal(0, count.GetNbEnnemiesSpawned());
        Assert.True(spawner.ContainsFlag(cleared));
    }

    // An empty slot of the nest's action array, as the inspector leaves it
    [Fact]
    public void AnEmptyActionSlotStillLetsTheSpawnedEnemyBeCounted()
    {
        SpawnEnemyAction spawn = Room.Data<SpawnEnemyAction>("SpawnBats");
        spawn.count = 1;
        spawn.spawnOffsets = new List<Vector2> { new Vector2(2f, 0f) };

        CountSpawnEnnemiesHandler count = Nest(spawn, 1);

        Assert.Equal(1, count.GetNbEnnemiesSpawned());
    }

    // Rules of the decisions, the targeting, the detection and the spawn

    static void Move(MagicCustomController controller, float x)
    {
        // Two steps follow the move before the caller reads the detector.
        controller.transform.position = new Vector3(x, 0.1f, 0f);
        EngineLoop.Step();
        EngineLoop.Step();
    }

    // The lowest priority number wins; the list waits its cooldown between decisions, a chosen decision its own cooldown
    [Fact]
    public void DecisionsFollowPriorityTheListCooldownAndTheirOwnCooldown()
    {
        Player(2f);
        ChangeStateDecision flee = Decision("Flee", 1, Hurt(0.5f));
        // Flee gets its own 0.8 s cooldown, on top of the list's 0.5 s between decisions.
        flee.cooldowns.Add(new GenericCombatBehaviorHandler.GenericAttackDecision.CooldownData { cooldown = new Vector2(0.8f, 0.8f) });
        MagicCustomController enemy = Activate(Fighter(0.5f, Decision(StateNames.Attack, 3, InRange(3f)), flee));
        StateMachine stateMachine = enemy.GetComponent<StateMachine>();
        EngineLoop.Run(0.1f);
        // 6 damage leaves 4 of 10 life, a ratio of 0.4, under Flee's 0.5. Flee's condition holds
        // from here on.
        enemy.GetComponent<ClassicHealthManager>().ApplyDamage(6f);

        EngineLoop.Run(0.2f);
        // The cumulative times are 0.3 s Attack, 0.8 s Flee, 1.3 s Attack and 1.7 s Flee. Attack
        // comes back at 1.3 s, though Flee still qualifies, because Flee's own cooldown is
        // running.
        Assert.True(stateMachine.IsStateActive(StateNames.Attack));
        EngineLoop.Run(0.5f);
        Assert.True(stateMachine.IsStateActive("Flee"));
        EngineLoop.Run(0.5f);
        Assert.True(stateMachine.IsStateActive(StateNames.Attack));
        EngineLoop.Run(0.4f);
        Assert.True(stateMachine.IsStateActive("Flee"));
    }

    // A healer attacks until an ally in its healing area is hurt: the heal behavior then asks to interrupt, and the heal decision wins
    [Fact]
    public void AHurtAllyInTheHealingAreaInterruptsTheAttacksForTheHeal()
    {
        Player(2f);
        MagicCustomController ally = Activate(Body("Ally", CustomControllerType.Enemy, -2f));
        // Heal has priority 1 and Attack has priority 3. Heal wins as soon as its ally condition
        // holds.
        GameObject root = Fighter(0f, Decision(StateNames.Attack, 3, InRange(3f)), Decision("Heal", 1, Room.Data<HealthAlliesConditionData>("Allies")));
        HealEnemiesBehavior heal = root.AddComponent<HealEnemiesBehavior>();
        heal.allData.DefaultData = Room.Data<HealEnemiesBehaviorData>("Heal");
        // A 4-unit healing radius contains the ally at x = −2.
        heal.allData.DefaultData.radius = 4f;
        heal.healingArea = root.AddComponent<CircleCollider2D>();
        heal.healingArea.isTrigger = true;
        StateMachine stateMachine = Activate(root).GetComponent<StateMachine>();

        EngineLoop.Run(0.1f);
        Assert.True(stateMachine.IsStateActive(StateNames.Attack));
        // 3 damage leaves the ally at 7 of 10, which makes the Heal decision win within 0.1 s.
        ally.GetComponent<ClassicHealthManager>().ApplyDamage(3f);
        EngineLoop.Run(0.1f);
        Assert.True(stateMachine.IsStateActive("Heal"));
    }

    // Healed back to full, an ally leaves the heal: the enemy-side stop actions run on the ally, the healer-side ones on the healer
    [Fact]
    public void AFullyHealedAllyGetsTheEnemySideStopActions()
    {
        MagicCustomController ally = Activate(Body("Ally", CustomControllerType.Enemy, -2f));
        GameObject root = Body("Healer", CustomControllerType.Enemy, 0f, typeof(HealEnemiesBehavior));
        HealEnemiesBehavior heal = root.GetComponent<HealEnemiesBehavior>();
        heal.allData.DefaultData = Room.Data<HealEnemiesBehaviorData>("Heal");
        // autoRunDuringOtherStates lets the heal run on this plain body, which has no state
        // machine or combat decisions.
        heal.allData.DefaultData.autoRunDuringOtherStates = true;
        heal.allData.DefaultData.radius = 4f;
        GameActionTests.Probe onHealer = Room.Data<GameActionTests.Probe>("StopHealer"), onEnemy = Room.Data<GameActionTests.Probe>("StopEnemy");
        heal.allData.DefaultData.toDoOnStoptHealHealer = new GameAction[] { onHealer };
        heal.allData.DefaultData.toDoOnStoptHealEnemy = new GameAction[] { onEnemy };
        heal.healingArea = root.AddComponent<CircleCollider2D>();
        heal.healingArea.isTrigger = true;
        Activate(root);
        EngineLoop.Run(0.1f);

        ClassicHealthManager allyHealth = ally.GetComponent<ClassicHealthManager>();
        allyHealth.ApplyDamage(3f);
        // After 2 s the ally is back to full life. Each probe was called exactly once: the healer
        // side with the heal behaviour as caller, the enemy side with the ally's health manager.
        EngineLoop.Run(2f);

        Assert.Equal(1f, allyHealth.LifeRatio);
        Assert.Equal(new MonoBehaviour[] { heal }, onHealer.callers);
        Assert.Equal(new MonoBehaviour[] { allyHealth }, onEnemy.callers);
    }

    // Seen only in front, within the angle and the distance; lost beyond the distance
    [Fact]
    public void APlayerIsDetectedWithinTheAngleAndTheDistanceOnly()
    {
        MagicCustomController player = Player(9f);
        PlayerDetectorBehavior detector = Activate(Fighter(0f)).GetComponentInChildren<PlayerDetectorBehavior>();
        EngineLoop.Step();
        // At x = 9 the player is beyond the 8-unit distance.
        Assert.Equal(PlayerDetectorBehavior.State.Nobody, detector.CurrentState);
        Move(player, -3f);
        // At x = −3 the player is within distance but outside the angle, so is not seen.
        Assert.Equal(PlayerDetectorBehavior.State.Nobody, detector.CurrentState);
        Move(player, 3f);
        Assert.Equal(PlayerDetectorBehavior.State.AtLeastOne, detector.CurrentState);
        Assert.Same(player, detector.CurrentTarget);
        // Moving back to x = 9 goes past the loose distance of 8, so the player is lost again.
        Move(player, 9f);
        Assert.Equal(PlayerDetectorBehavior.State.Nobody, detector.CurrentState);
    }

    // A cinematic hides the players from the enemies, then shows them again
    [Fact]
    public void PlayersHiddenFromEnemiesAreNotDetected()
    {
        MagicCustomController player = Player(3f);
        PlayerDetectorBehavior detector = Activate(Fighter(0f)).GetComponentInChildren<PlayerDetectorBehavior>();

        CinematicManager.MakeAllPlayerVisibleFromEnemies(false);
        Move(player, 3f);
        Assert.Equal(PlayerDetectorBehavior.State.Nobody, detector.CurrentState);

        // The visibility is static, and this call restores it, so later tests still see players.
        CinematicManager.MakeAllPlayerVisibleFromEnemies(true);
        Move(player, 3f);
        Assert.Equal(PlayerDetectorBehavior.State.AtLeastOne, detector.CurrentState);
    }

    // Between targets of equal health, the chooser takes the closer one when told to
    [Fact]
    public void OnEqualHealthTheChooserTakesTheCloserTarget()
    {
        // Both allies have full life, so HP alone cannot decide. The one at −2 is 2 units away,
        // against 4, and is chosen.
        Activate(Body("Ally", "Ally", 4f));
        Activate(Body("Ally", "Ally", -2f));
        TargetingHandlerData targeting = Room.Data<TargetingHandlerData>("Targeting");
        targeting.findConditions = new List<TargetFindCondition> { Room.Data<TargetControllerInRadiusFindCondition>("InRadius"), Room.Data<RemoveSelfFromTargetFindCondition>("RemoveSelf") };
        HpTargetChooser chooser = Room.Data<HpTargetChooser>("Closer");
        chooser.equalityBehaviour = HpTargetChooser.EEqualityBehaviour.CLOSER;
        targeting.bestTargetChooser = chooser;
        TargetingHandler handler = Activate(Fighter(0f)).GetComponentInChildren<TargetingHandler>();

        // Targets are collected directly from the data, without waiting for a decision to run.
        handler.CollectTargets(targeting);
        Assert.Equal(-2f, handler.BestTarget.controllerTarget.transform.position.x);
    }

    // Offsets missing for some of the count fall back to the first offset; an index without an enemy spawns none
    [Fact]
    public void TheSpawnCountFallsBackToTheFirstOffsetAndAnUnknownIndexSpawnsNone()
    {
        SpawnEnemyAction spawn = Room.Data<SpawnEnemyAction>("SpawnBats");
        spawn.count = 3;
        spawn.initialSpawnOffset = new Vector2(1f, 0f);
        // With count 3 and one offset, the first bat uses (−2, 0). The other two use
        // initialSpawnOffset's (1, 0), giving x positions −2, 1 and 1.
        spawn.spawnOffsets = new List<Vector2> { new Vector2(-2f, 0f) };
        CountSpawnEnnemiesHandler count = Nest(spawn);
        Assert.Equal(new[] { -2f, 1f, 1f }, Bats().ConvertAll(b => b.transform.position.x));

        // The nest lists a single enemy, at index 0. Index 1 spawns nothing, and the count stays
        // at 3.
        spawn.toSpawnIndex = 1;
        spawn.Action(count);
        Assert.Equal(3, count.GetNbEnnemiesSpawned());
    }
}
