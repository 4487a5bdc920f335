/*
 * Builds small scenes of inactive game objects, configures their components and data assets, then
 * activates them and drives the run manager, engine loop and input to check run events,
 * challenges, quests, collectibles, loot and the shop. The constructor resets shared singletons
 * and input, and creates the run manager that every test starts, stops or listens on. Scene
 * helpers create the objects and data each test needs. Tests send events through actions or game
 * objects, and read results back from the run manager, `PlayerData.instance`, or the `heard` list
 * that run event listeners fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DefaultNamespace.General;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRun.Challenges;
using Magic.Gameplay.GameRunEvents;
using Magic.Gameplay.Quests;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using FloatValueCheck = Magic.Gameplay.Quests.FloatValueCheck;
using Behavior = Magic.Gameplay.GameRunEvents.GameRunEventFilterData.EFilterBehavior;

// Run events, challenges and quests, collectibles, loot and shop, in a game scene with its run manager
public class RunEventTests : EngineTest, IDisposable
{
    /// <summary>
    /// Coin is 0 because the constructor lists "Coin" first in the collectible types, so index 0
    /// names it. JumpAction is the id that the constructor gives the "Jump" action, and tests press
    /// it with `SetButton`.
    /// </summary>
    const int PlayerLayer = 9, JumpAction = 1, Coin = 0;
    readonly MagicGameRunManager run;
    /// <summary>
    /// Run events caught by listeners registered with `RegisterOnGameRunEvent`. Since xUnit makes a
    /// new instance for each test, this list starts empty in every test.
    /// </summary>
    readonly List<GameRunEvent> heard = new List<GameRunEvent>();

    public RunEventTests()
    {
        // Fixed 0.02 s frames make the `EngineLoop.Run` durations below predictable; for example,
        // 0.3 s is fifteen frames.
        EngineLoop.FrameTime = 0.02f;
        // The player singleton is cleared so coin counts and inventory from an earlier test cannot
        // carry over.
        PlayerData.instance = null;
        CollectibleTypesList.Instance.all = new List<string> { "Coin", "Gem" };
        // Completed challenges are collected in this shared list, and the grouped challenge test
        // checks its exact order, so it must start empty.
        GenericUIObjectsList.Instance.completedChallenges.Clear();
        ReInput.Clear();
        ReInput.AddAction(JumpAction, "Jump");
        ReInput.AddPlayer("Player0");
        run = Room.RunManagers(typeof(MagicInputHandlerHelper), typeof(LevelManager));
    }

    // Spawners ask the RandomListMapper asset: the one made here is not the one that other tests load
    public new void Dispose()
    {
        UnityEngine.Object.DestroyImmediate(RandomListMapper.Instance);
        base.Dispose();
    }

    #region Scene
    /// <summary>
    /// The root is created inactive, so components added to it can be set up before Unity runs
    /// their Awake. Callers activate it with `Room.Activate` once it is set up.
    /// </summary>
    static GameObject Root(string name, Vector2 position)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        root.transform.position = position;
        root.AddComponent<MagicCustomController>();
        return root;
    }

    /// <summary>
    /// With zero gravity the player stays where it is placed, so trigger zones and spawn points set
    /// at the same position overlap it. Collisions go on a child that uses the player layer and the
    /// "Player" tag. Health has a maximum of 10. Returns Rewired player 0, used to press buttons,
    /// along with the controllable component.
    /// </summary>
    static (Player, UserControllableSimple) PlayerAt(Vector2 position)
    {
        GameObject root = Root("Player", position);
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        GameObject colliders = new GameObject("Colliders") { layer = PlayerLayer, tag = "Player" };
        colliders.transform.SetParent(root.transform, false);
        BaseControllerMovement move = root.AddComponent<BaseControllerMovement>();
        move.physicColComps = new Collider2D[] { colliders.AddComponent<BoxCollider2D>() };
        move.allData.DefaultData = Room.Data<ControllerMovementData>("Move");
        GenericHealthManagerData health = Room.Data<GenericHealthManagerData>("Health");
        health.maxLifeHandle.defaultValue = 10f;
        root.AddComponent<ClassicHealthManager>().allData.DefaultData = health;
        UserControllableSimple user = root.AddComponent<UserControllableSimple>();
        user.allData.DefaultData = Room.Data<UserControllableData>("User");
        root.AddComponent<MagicInputHandler>();
        Room.Activate(root);
        return (ReInput.players.GetPlayer(0), user);
    }

    /// <summary>
    /// Registers the prefab under the guid, so spawning or loading by that `MagicAsset` resolves to
    /// this prefab.
    /// </summary>
    static MagicAsset Asset(string guid, GameObject prefab)
    {
        Addressables.Register(guid, Room.Prefab(prefab));
        return new MagicAsset(guid);
    }

    /// <summary>
    /// Builds an Or list of weighted entries. The draw test shows that a weight of 0 is never
    /// picked.
    /// </summary>
    static RandomList Loot(params (MagicAsset, float)[] assets)
    {
        RandomList loot = Room.Data<RandomList>("Loot");
        loot.allAssets = new AndOrObjectList { type = AndOrObjectList.Type.Or, allAssets = assets.Select(a => (ObjectContainer)new AssetAndWeight { asset = a.Item1, weight = a.Item2 }).ToList() };
        return loot;
    }

    /// <summary>
    /// Listeners match events by full type name, so T must be the concrete event class that is
    /// sent.
    /// </summary>
    static GameRunEventToListen Listen<T>(params GameRunEventFilterData[] filters) where T : GameRunEvent
        => new GameRunEventToListen { eventName = typeof(T).FullName, eventFilters = new List<GameRunEventFilterData>(filters) };

    /// <summary>
    /// ONE_OF passes events whose generic id is listed. The filter test passes NONE_OF to invert
    /// this.
    /// </summary>
    static GenericGameRunEventFilterData Generic(int genericEvent, GenericGameRunEventFilterData.ECheckBehavior check = GenericGameRunEventFilterData.ECheckBehavior.ONE_OF)
    {
        GenericGameRunEventFilterData filter = Room.Data<GenericGameRunEventFilterData>("Generic" + genericEvent);
        filter.checkBehavior = check;
        filter.possiblesEvents.Add(genericEvent);
        return filter;
    }

    /// <summary>
    /// The challenge needs `needed` received events to succeed. With MULT_NB_RECEIVED, the tests
    /// expect a total of 4 for two events, 0 on failure, and 6 for three events.
    /// </summary>
    static EventBasedEndOfGameRunChallengeData Challenge(int needed, params GameRunEventToListen[] events)
    {
        EventBasedEndOfGameRunChallengeData challenge = Room.Data<EventBasedEndOfGameRunChallengeData>("Challenge");
        challenge.pointsBehavior = EventBasedEndOfGameRunChallengeData.EPointsBehavior.MULT_NB_RECEIVED;
        challenge.neededEvtCountToSuccess = needed;
        challenge.listenedEvents.AddRange(events);
        return challenge;
    }

    static SendGameRunEventAction Send(GameRunEventCreator creator)
    {
        SendGameRunEventAction send = Room.Data<SendGameRunEventAction>("Send");
        // Each sent event carries a value of 1, which the challenge totals below are based on.
        send.eventValue = 1;
        send.eventCreator = creator;
        return send;
    }

    static SendGameRunEventAction SendGeneric(int genericEvent)
    {
        GenericGameRunEventCreator creator = Room.Data<GenericGameRunEventCreator>("Generic");
        creator.eventToSend = genericEvent;
        return Send(creator);
    }
    #endregion

    #region Run events
    [Fact]
    public void KillsAreMadeIntoEventsFromTheKilledBodyFilteredByEnemyTypeAndHeardByTheRun()
    {
        EnemyKilledGameRunEventFilterData bats = Room.Data<EnemyKilledGameRunEventFilterData>("Bats");
        bats.enemyControllerCheck.filterByControllerType = true;
        bats.enemyControllerCheck.controllerTypes.Add("Bat");
        run.endOfRunData.Challenges.Add(Challenge(1, Listen<EnemyKilledGameRunEvent>(bats)));
        run.StartRun();
        SendGameRunEventAction killed = Send(Room.Data<EnemyKilledGameRunEventCreator>("EnemyKilled"));

        // Two Bats and a Slime are killed. The Bat filter lets only the two Bat kills through,
        // which gives the received count of 2 and total of 4 asserted below.
        foreach (string type in new[] { "Bat", "Slime", "Bat" })
        {
            // Each enemy gets its own health data and is activated before `Action` reads the
            // killed body from its health manager.
            MagicCustomController enemy = Room.Controller(type, type, typeof(ClassicHealthManager));
            ClassicHealthManager health = enemy.GetComponentInChildren<ClassicHealthManager>(true);
            health.allData.DefaultData = Room.Data<GenericHealthManagerData>(type + "Health");
            enemy.gameObject.SetActive(true);
            killed.Action(health);
        }
        run.StopRun();

        EventBasedEndOfGameRunChallenge hunt = (EventBasedEndOfGameRunChallenge)Assert.Single(run.EndOfRunChallenges);
        Assert.Equal(2, hunt.GetTotalEventReceived());
        Assert.Equal(4, hunt.TotalValue);
    }

    /// <summary>
    /// The currency filter does not apply to a generic event and is skipped. Traced cases: AND with
    /// 1 gives ONE_OF{1} true and NONE_OF{2} true, so valid. AND with 3 fails ONE_OF{1}. OR with 3
    /// passes on NONE_OF{2}. OR with 2 fails both.
    /// </summary>
    [Theory]
    [InlineData(Behavior.AND, 1, true)]
    [InlineData(Behavior.AND, 3, false)]
    [InlineData(Behavior.OR, 3, true)]
    [InlineData(Behavior.OR, 2, false)]
    public void AnEventsFiltersAreJoinedByAndOrOrAndThoseOfOtherEventsAreSkipped(Behavior behavior, int genericEvent, bool valid)
    {
        List<GameRunEventFilterData> filters = new List<GameRunEventFilterData>
        {
            Room.Data<CurrencyGameRunEventFilterData>("AnyCurrency"),
            Generic(1),
            Generic(2, GenericGameRunEventFilterData.ECheckBehavior.NONE_OF)
        };
        // The event is created straight from the creator with value 1 and null context, without
        // being sent, so only `ValidateFilters` is tested.
        GameRunEvent evt = SendGeneric(genericEvent).eventCreator.CreateGameRunEvent(1, null, null);

        Assert.Equal(valid, evt.ValidateFilters(filters, behavior));
    }
    #endregion
    #region Challenges and quests
    [Fact]
    public void AGroupedChallengeStartsWithTheRunNoticesEachChildCompletedAndKeepsTheBestWhenTheRunEnds()
    {
        EventBasedEndOfGameRunChallengeData ones = Challenge(1, Listen<GenericGameRunEvent>(Generic(1)));
        EventBasedEndOfGameRunChallengeData twos = Challenge(2, Listen<GenericGameRunEvent>(Generic(2)));
        GroupedEndOfGameRunChallengeData best = Room.Data<GroupedEndOfGameRunChallengeData>("Best");
        best.challenges.AddRange(new[] { ones, twos });
        run.endOfRunData.Challenges.Add(best);
        run.StartRun();

        // The third event 2 reaches the twos child, which needs two, before the single event 1
        // completes the ones child. This gives the completion order of child 1 and then child 0
        // that is checked below.
        for (int i = 0; i < 3; i++)
        {
            SendGeneric(2).Action(run);
        }
        SendGeneric(1).Action(run);
        run.StopRun();

        GroupedEndOfGameRunChallenge grouped = (GroupedEndOfGameRunChallenge)Assert.Single(run.EndOfRunChallenges);
        Assert.Equal(new[] { grouped.challenges[1], grouped.challenges[0] }, GenericUIObjectsList.Instance.completedChallenges);
        // Of the two children, the grouped challenge keeps the higher total: 6, from the twos
        // child after three events.
        Assert.Equal(6, grouped.TotalValue);
    }

    [Fact]
    public void TheCoinQuestCountsCollectedCoinsTheCheckQuestReadsLifeAndCoinsAndTheTimerQuestEndsWithRunTime()
    {
        EventBasedGenericQuestContractData threeCoins = Room.Data<EventBasedGenericQuestContractData>("ThreeCoins");
        // `limitNumber` is private to the base contract data, so reflection sets the coin quest's
        // target of 3.
        typeof(GenericQuestContractData).GetField("limitNumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(threeCoins, 3);
        threeCoins.EventsToListen.Add(Listen<CurrencyCollectedGameRunEvent>());
        TimerGenericQuestContractData inOneSecond = Room.Data<TimerGenericQuestContractData>("InOneSecond");
        inOneSecond.time = 1f;
        // AFTER_TIME_FROM_NOW counts the 1 s from the moment the quest is enabled, not from the
        // start of the run.
        inOneSecond.timeBehavior = GameRunManager.TimeAction.EBehavior.AFTER_TIME_FROM_NOW;
        CheckGenericQuestContractData richAndWell = Room.Data<CheckGenericQuestContractData>("RichAndWell");
        richAndWell.toCheck.Add(new PlayerHealthCheck { lifeValueCheck = new FloatValueCheck { checkType = FloatValueCheck.ECheckType.EQUALS, wantedCount = 1f } });
        // The check quest needs the life check to equal 1 and more than 2 coins, so two coins are
        // not enough and the third coin is.
        richAndWell.toCheck.Add(new CollectibleCheck { collectibleType = Coin, collectibleCountCheck = new FloatValueCheck { checkType = FloatValueCheck.ECheckType.SUPERIOR, wantedCount = 2f } });
        // The run starts before the player spawns and before the quests are enabled, so the quests
        // can hear the collectible events.
        run.StartRun();
        (_, UserControllableSimple player) = PlayerAt(Vector2.zero);
        List<GenericQuestContract> finished = new List<GenericQuestContract>();
        List<GenericQuestContract> quests = new List<GenericQuestContract>();
        foreach (GenericQuestContractData data in new GenericQuestContractData[] { threeCoins, inOneSecond, richAndWell })
        {
            quests.Add(data.CreateInstance());
            // `OnEnable` is what makes a quest start listening and timing. Created instances that
            // are never enabled would not progress.
            quests[quests.Count - 1].OnEnable();
            quests[quests.Count - 1].RegisterOnFinishedListener(finished.Add, true);
        }
        AddCollectibleGameAction coin = Room.Data<AddCollectibleGameAction>("Coin");
        coin.value = 1;

        coin.Action(player);
        coin.Action(player);
        // After two coins and 0.5 s, the coin quest is at 2 of 3 and the 1 s timer has not run
        // out, so nothing has finished yet.
        EngineLoop.Run(0.5f);
        Assert.Empty(finished);
        Assert.False(quests[2].IsFullfilled);
        coin.Action(player);
        // The total time reaches 1.1 s after the third coin, so the coin quest finishes first and
        // then the timer. The finished list holds only these two, even though the check quest
        // reports fulfilled.
        EngineLoop.Run(0.6f);

        Assert.Equal(new[] { quests[0], quests[1] }, finished);
        Assert.Equal(3, quests[0].CurrentQuestValue);
        Assert.True(quests[2].IsFullfilled);
    }

    [Theory]
    [InlineData(2, false, 4)]
    [InlineData(1, false, 0)]
    [InlineData(2, true, 0)]
    public void AChallengeScoresOnlyWithEnoughWantedEventsAndNoForbiddenOne(int wanted, bool forbidden, int points)
    {
        // `shouldReceiveEvent` false makes a clear-run event forbidden: receiving it fails the
        // challenge.
        GameRunEventToListen noClear = Listen<ClearRunGameRunEvent>();
        noClear.shouldReceiveEvent = false;
        // Two generic events are needed. The cases trace as: 2 events with no clear scores 4; 1
        // event is short of the needed count and scores 0; 2 events plus a clear is failed and
        // scores 0.
        run.endOfRunData.Challenges.Add(Challenge(2, Listen<GenericGameRunEvent>(), noClear));
        run.StartRun();

        for (int i = 0; i < wanted; i++)
        {
            SendGeneric(1).Action(run);
        }
        if (forbidden)
        {
            Send(Room.Data<ClearRunGameRunEventCreator>("ClearRun")).Action(run);
        }
        run.StopRun();

        EventBasedEndOfGameRunChallenge challenge = (EventBasedEndOfGameRunChallenge)run.EndOfRunChallenges[0];
        Assert.Equal(points != 0, !challenge.IsFailed());
        Assert.Equal(points, challenge.TotalValue);
    }

    /// <summary>
    /// The run clock is at 2 s when the quest is enabled and 3.5 s at the end. GLOBAL_TIME's 3 s
    /// mark is passed, so it is fulfilled. AFTER_TIME_FROM_NOW targets 2 + 3 = 5 s, so it is not.
    /// Stopping the run first keeps GLOBAL_TIME from being fulfilled.
    /// </summary>
    [Theory]
    [InlineData(GameRunManager.TimeAction.EBehavior.GLOBAL_TIME, false, true)]
    [InlineData(GameRunManager.TimeAction.EBehavior.AFTER_TIME_FROM_NOW, false, false)]
    [InlineData(GameRunManager.TimeAction.EBehavior.GLOBAL_TIME, true, false)]
    public void ATimerQuestEndsAtItsRunTimeUnlessTheRunEndsFirst(GameRunManager.TimeAction.EBehavior behavior, bool runEnds, bool fullfilled)
    {
        TimerGenericQuestContractData data = Room.Data<TimerGenericQuestContractData>("Timer");
        data.time = 3f;
        data.timeBehavior = behavior;
        run.StartRun();
        run.IncreaseRunTime(2f);
        GenericQuestContract quest = data.CreateInstance();
        quest.OnEnable();

        if (runEnds)
        {
            run.StopRun();
        }
        run.IncreaseRunTime(1.5f);

        Assert.Equal(fullfilled, quest.IsFullfilled);
    }
    #endregion
    #region Collectibles, currencies, loot, shop
    [Fact]
    public void ACoinThePlayerWalksIntoIsCountedSentAsACurrencyEventAndGivenBackToItsPool()
    {
        run.StartRun();
        // The listener is registered before the coin exists, so the collection event cannot be
        // missed.
        run.RegisterOnGameRunEvent<CurrencyCollectedGameRunEvent>(heard.Add, true);
        GameObject root = Root("Coin", Vector2.zero);
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BaseControllerMovement move = root.AddComponent<BaseControllerMovement>();
        move.physicColComps = new Collider2D[] { root.AddComponent<BoxCollider2D>() };
        move.allData.DefaultData = Room.Data<ControllerMovementData>("CoinMove");
        // The take trigger sits on its own child with a `TriggerListener`. The coin only becomes
        // takable 0.1 s after it spawns.
        GameObject take = new GameObject("Take");
        take.transform.SetParent(root.transform, false);
        take.AddComponent<TriggerListener>();
        CollectibleBehavior collectible = root.AddComponent<CollectibleBehavior>();
        collectible.takeCol = take.AddComponent<CircleCollider2D>();
        collectible.takeCol.isTrigger = true;
        collectible.allData.DefaultData = Room.Data<CollectibleBehaviorData>("CoinData");
        collectible.allData.DefaultData.timeBeforeBeingTakable = 0.1f;
        // The configured coin becomes the prefab for "coin-guid", and the pool spawns copies of
        // it.
        MagicAsset coin = Asset("coin-guid", Room.Activate(root).gameObject);
        PlayerAt(new Vector2(5f, 0f));

        // The coin spawns on top of the player at (5, 0). Running 0.3 s goes past the 0.1 s delay,
        // so it gets taken.
        GameObject spawned = PoolManager.InstantiateAtPos(coin, new Vector3(5f, 0f, 0f)).Item1;
        EngineLoop.Run(0.3f);

        Assert.Equal(1, PlayerData.instance.GetCollectibleCount(0, Coin));
        CurrencyCollectedGameRunEvent collected = (CurrencyCollectedGameRunEvent)Assert.Single(heard);
        Assert.Equal((Coin, 1), (collected.currencyType, collected.quantity));
        // Once taken, the spawned copy is deactivated rather than left in the scene.
        Assert.False(spawned.activeSelf);
    }

    [Fact]
    public void OpeningAChestLootsItsCoinAtOnceAfterPrepooling()
    {
        MagicAsset coin = Asset("coin-guid", Room.Controller("Coin", "None").gameObject);
        GameObject root = Root("Chest", Vector2.zero);
        GameObject zone = new GameObject("Zone");
        zone.transform.SetParent(root.transform, false);
        zone.AddComponent<BoxCollider2D>().isTrigger = true;
        InputListener input = zone.AddComponent<InputListener>();
        input.inputNeeded = MagicInputName.Jump;
        input.showIcon = false;
        ChestLoot chest = root.AddComponent<ChestLoot>();
        // Opening the chest runs `DoLootAction`, which spawns from the `LootBehavior` on the same
        // root.
        chest.data = Room.Data<InputListenerTriggerData>("Open");
        chest.data.actionOnActivate.Add(Room.Data<DoLootAction>("DoLoot"));
        LootBehavior loot = root.AddComponent<LootBehavior>();
        loot.loot = Loot((coin, 1f));
        Room.Activate(root);
        (Player pad, _) = PlayerAt(Vector2.zero);
        // The player stands in the chest's trigger zone. One step lets the overlap register before
        // the button is pressed.
        EngineLoop.Run(0.1f);

        pad.SetButton(JumpAction, true);
        EngineLoop.Run(0.1f);

        // One coin is spawned, and it is already active in the scene within the 0.1 s after the
        // press.
        Assert.Single(loot.SpawnedObj);
        Assert.True(loot.SpawnedObj[0].gameObject.activeInHierarchy);
    }

    [Theory]
    [InlineData(5, true, 2)]
    [InlineData(2, false, 2)]
    public void AShopTriggerSellsItsListedItemOnlyToAPlayerWhoCanPayIt(int coins, bool bought, int left)
    {
        // The item's description term needs a localization entry before the shop UI uses it.
        I2.Loc.LocalizationManager.AddTerm("BootsDesc", "English", "Fast boots");
        BuyableItem boots = Room.Data<BuyableItem>("Boots");
        boots.descriptionTerm = "BootsDesc";
        boots.price.Add(new BuyableItem.ItemPrice { currencyType = Coin });
        boots.price[0].costHandle.defaultValue = 3;
        BuyableItemList list = Room.Data<BuyableItemList>("BuyableList");
        list.allCategories = new[] { new BuyableItemList.Category { allItems = { boots } } };
        Resources.Register("BuyableList", list);
        // The cached list is cleared before the shop reads the boots back through
        // `BuyableItemList.BuyableList` below.
        BuyableItemList.BuyableList = null;
        run.StartRun();
        (_, UserControllableSimple player) = PlayerAt(Vector2.zero);
        // The boots cost 3 coins. 5 coins can pay, leaving 2. 2 coins cannot, so the count stays
        // at 2 and no spend event is heard.
        PlayerData.instance.IncrementCollectibleCount(0, Coin, coins);
        run.RegisterOnGameRunEvent<SpendCurrencyGameRunEvent>(heard.Add, true);
        GameObject root = Root("Stand", Vector2.zero);
        InGameShopItemTrigger shop = root.AddComponent<InGameShopItemTrigger>();
        shop.data = Room.Data<InputListenerTriggerData>("Buy");
        shop.chooseAssociatedItem = true;
        shop.SetBuyableItem(BuyableItemList.BuyableList.allCategories[0].allItems[0]);
        shop.uiInfo = root.AddComponent<InGameShopItemUI>();
        Room.Activate(root);

        // `ForceActivate` buys for the given player without waiting for input in the trigger.
        shop.ForceActivate(player);

        Assert.Equal(bought, shop.IsBuyed);
        Assert.Equal(left, PlayerData.instance.GetCollectibleCount(0, Coin));
        Assert.Equal(bought ? 1 : 0, heard.Count);
        Assert.Equal(bought, ((MagicPlayerData.MagicData)PlayerData.instance.GetPlayerData()).inventory.Contains(boots));
    }

    [Theory]
    [InlineData(ChangeCollectibleAction.ChangeType.Add, Coin, 3, true)]
    [InlineData(ChangeCollectibleAction.ChangeType.Add, Coin, 10, false)]
    [InlineData(ChangeCollectibleAction.ChangeType.Add, 1, 3, false)]
    [InlineData(ChangeCollectibleAction.ChangeType.Remove, Coin, 3, true)]
    public void ACurrencyFilterPassesOnlyItsCurrencyBelowItsMaximum(ChangeCollectibleAction.ChangeType change, int type, int quantity, bool valid)
    {
        CurrencyGameRunEventFilterData fewCoins = Room.Data<CurrencyGameRunEventFilterData>("FewCoins");
        fewCoins.checkCollectibleType.filterByCollectibleType = true;
        fewCoins.checkCollectibleType.collectibleTypes.Add(Coin);
        // INFERIOR 10 passes only quantities below 10, so adding 10 coins fails while adding 3
        // passes.
        fewCoins.quantityChecks.Add(new Magic.Gameplay.GameRunEvents.IntValueCheck { checkType = Magic.Gameplay.GameRunEvents.IntValueCheck.ECheckType.INFERIOR, wantedCount = 10 });
        run.RegisterOnGameRunEvent<CurrencyCollectedGameRunEvent>(heard.Add, true);
        run.RegisterOnGameRunEvent<SpendCurrencyGameRunEvent>(heard.Add, true);
        ChangeCollectibleAction action = Room.Data<ChangeCollectibleAction>("Change");
        (action.changeType, action.collectibleType, action.value) = (change, type, quantity);

        // Adding sends a collected event and removing sends a spend event. Both are currency
        // events, so one check works for both. Removing 3 from an empty count leaves -3.
        action.Apply(null);

        CurrencyGameRunEvent evt = (CurrencyGameRunEvent)Assert.Single(heard);
        Assert.Equal(change == ChangeCollectibleAction.ChangeType.Add, evt is CurrencyCollectedGameRunEvent);
        // Type 1 is the second entry, "Gem", so it fails the Coin-only filter even with a small
        // quantity.
        Assert.Equal(valid, evt.ValidateFilters(new List<GameRunEventFilterData> { fewCoins }, Behavior.AND));
        Assert.Equal(change == ChangeCollectibleAction.ChangeType.Add ? quantity : -quantity, PlayerData.instance.GetCollectibleCount(0, type));
    }

    [Fact]
    public void AChestsLootIsDrawnByWeightFromTheLevelSeedAndItsID()
    {
        // The weight of 0 keeps "never" from being picked, and the three other entries have equal
        // weight.
        RandomList table = Loot((new MagicAsset("never"), 0f), (new MagicAsset("coin"), 1f), (new MagicAsset("gem"), 1f), (new MagicAsset("ruby"), 1f));
        // Every call builds a new chest with the given ID, so repeated draws for one ID show
        // whether the pick depends only on the table and the ID.
        string Draw(int id)
        {
            LootBehavior chest = Root("Chest", Vector2.zero).AddComponent<LootBehavior>();
            (chest.loot, chest.ID) = (table, id);
            return Assert.Single(chest.GetDynamicReferences()).Guid;
        }

        HashSet<string> drawn = new HashSet<string>();
        for (int id = 1; id <= 20; id++)
        {
            Assert.Equal(Draw(id), Draw(id));
            drawn.Add(Draw(id));
        }

        Assert.DoesNotContain("never", drawn);
        Assert.True(drawn.Count > 1);

        LootBehavior refreshed = Root("Chest", Vector2.zero).AddComponent<LootBehavior>();
        (refreshed.loot, refreshed.ID) = (table, 1);
        refreshed.GetDynamicReferences();
        // `Range(2, 19)` covers ids 2 to 20. Since more than one guid was drawn over ids 1 to 20,
        // at least one of these ids differs from id 1, so `First` finds one.
        int other = Enumerable.Range(2, 19).First(id => Draw(id) != Draw(1));
        // Setting a new ID must redraw: `ToSpawn` then matches a new chest's draw for that ID
        // instead of keeping id 1's pick.
        refreshed.SetIDAndRefresh(other);
        Assert.Equal(Draw(other), Assert.Single(refreshed.ToSpawn).Guid);
    }
    #endregion
}
