/*
 * Tests for dialogs, cinematics, UI modules, HUD status icons, damage numbers and shop items, each
 * building its own scene from the static helpers below. RunScene prepares Rewired, the collectible
 * list, the managers and a started run. Body and Player build controllers that can take damage and
 * statuses. Cinematic wires a cinematic manager, the camera switching and one director. A common
 * order runs through the helpers: a GameObject is deactivated, its components are added and their
 * fields set, and only then is it activated. Unity defers Awake and OnEnable on inactive objects,
 * so each component sees its references already in place when it wakes.
 */
using System.Collections.Generic;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRunEvents;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
using Rewired;
using RedBlueGames.Tools.TextTyper;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

// Dialog lines, cinematics run by their timeline, and the interface modules
public class DialogCinematicUITests : EngineTest
{
    // The dialog box of the game's UI scene, its text prefab as the UI artists build it
    static DialogManagerUI Dialogs(GameObject managers)
    {
        DialogManagerUI manager = managers.AddComponent<DialogManagerUI>();
        // Callers add this while the managers object is inactive, so the prefab is assigned before
        // the component's Awake runs at activation.
        manager.storyTextPrefab = Room.StoryTextPrefab();
        return manager;
    }

    // A scene whose run has started, as statuses, damage and collectibles need; jump is Rewired's action 1
    static void RunScene()
    {
        // Rewired state is static and outlives each test, so it is cleared before anything is
        // added. Action id 1 is the one the shop test presses with SetButton(1, true).
        ReInput.Clear();
        ReInput.AddAction(1, "Jump");
        ReInput.AddPlayer("Player0");
        // Index 0 is "Gold" and index 1 is "Gems". The shop test's collectible counts read these
        // two indices.
        CollectibleTypesList.Instance.all = new List<string> { "Gold", "Gems" };
        Room.Camera();
        Room.GameplaySettings();
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<ResourceLoader>();
        managers.AddComponent<GlobalStatusManager>();
        managers.AddComponent<MagicInputHandlerHelper>();
        Dialogs(managers);
        MagicGameRunManager run = managers.AddComponent<MagicGameRunManager>();
        run.endOfRunData = Room.Data<GameRunManagerData>("RunData");
        managers.SetActive(true);
        // StartRun is called only after activation, so every manager on the object has already
        // woken.
        run.StartRun();
    }

    // A controller that takes statuses and damage, as its prefab holds it, at (3, 1)
    static MagicCustomController Body(string name, params System.Type[] more)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        // This position is relied on elsewhere. The damage test expects its number at (3, 1, 0),
        // and the shop stand sits at the same point so the player starts inside its trigger.
        root.transform.position = new Vector3(3f, 1f, 0f);
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        DamageReceiver receiver = Room.Damageable(root, name, 20f);
        StatusBehavior statuses = root.AddComponent<StatusBehavior>();
        // The StatusBehavior and the damage receiver's health manager share one death manager.
        statuses.deathManager = receiver.healthManager.deathManager;
        // The feedback handler reports on this controller's own StatusBehavior.
        root.AddComponent<StatusFeedbackHandler>().statusManager = statuses;
        return controller;
    }

    // The player: a body moved by its rigidbody, read from the first Rewired player
    static UserControllableSimple Player()
    {
        GameObject root = Body("Player").gameObject;
        root.tag = "Player";
        UserControllableSimple user = root.AddComponent<UserControllableSimple>();
        user.allData.DefaultData = Room.Data<UserControllableData>("User");
        user.inputHandler = root.AddComponent<MagicInputHandler>();
        // The input handler needs a back-reference to the controllable it drives.
        user.inputHandler.userControllablecontroller = user;
        // The ClassicHealthManager is not added here. It is taken from root, where the Body setup
        // already put one.
        user.healthManager = root.GetComponent<ClassicHealthManager>();
        user.movementHandler = root.AddComponent<BaseControllerMovement>();
        // The movement handler uses the BoxCollider2D already on root as its physics collider.
        user.movementHandler.physicColComps = new Collider2D[] { root.GetComponent<BoxCollider2D>() };
        user.movementHandler.allData.DefaultData = Room.Data<ControllerMovementData>("Move");
        user.movementHandler.rigidB2D = root.AddComponent<Rigidbody2D>();
        // No floor exists in these scenes, so gravity is off to keep the player at y = 1 inside
        // the shop's trigger.
        user.movementHandler.rigidB2D.gravityScale = 0f;
        Spawn(root.GetComponent<MagicCustomController>());
        return user;
    }

    /// <summary>
    /// The controller gathers its behaviours while the object is still inactive. It is then
    /// activated and given one loop step before the test goes on.
    /// </summary>
    static void Spawn(MagicCustomController controller)
    {
        controller.GetAllMagicBehaviours();
        controller.gameObject.SetActive(true);
        EngineLoop.Step();
    }

    #region Dialogs

    [Fact]
    public void AnAutoAdvancedDialogShowsItsLinesInOrderAndReportsEachOneWhileItIsShown()
    {
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<MagicAudio>();
        Room.Camera();
        DialogManagerUI dialogs = Dialogs(managers);
        managers.SetActive(true);
        // Passing true includes inactive children, so the typer is found even if its object is not
        // active yet.
        TextTyper typer = dialogs.GetComponentInChildren<TextTyper>(true);
        List<string> completed = new List<string>();
        // Each report records the line paired with the typer's current text. "Hello/Hello"
        // therefore shows the line was fully typed at the moment it was reported.
        dialogs.onLineCompleted += line => completed.Add(line.line + "/" + typer.CurrentText);

        dialogs.LaunchDialog(Room.DialogLines("Hello", "Goodbye").dialogLines, false, 0.5f);
        // After three seconds both lines have been shown and reported, and the dialog is no longer
        // active.
        EngineLoop.Run(3f);

        Assert.Equal(new[] { "Hello/Hello", "Goodbye/Goodbye" }, completed);
        Assert.False(dialogs.IsDialogActive());
    }

    // Lines picked by index in the list's order, from the lines or the dialog; a selected dialog rests for its runs, a read one for good
    [Fact]
    public void LinesAreTakenByIndexAndASelectedDialogRestsForItsRuns()
    {
        DialogLinesData lines = Room.DialogLines("One", "Two", "Three");
        // Indices are read in the list's order, not the data's. {2, 0} over "One", "Two", "Three"
        // gives "Three" then "One".
        DialogLineSelector selector = new DialogLineSelector { type = DialogLineSelector.EType.LINE_DATA, dialogLines = lines, indexList = new List<int> { 2, 0 } };
        Assert.Equal(new[] { "Three", "One" }, selector.GetLines().ConvertAll(l => l.line));
        selector.type = DialogLineSelector.EType.DIALOG_DATA;
        selector.dialog = Room.Data<BasicDialogData>("Dialog");
        // In DIALOG_DATA mode, a dialog with no lines data set yields an empty list rather than
        // the selector's own lines.
        Assert.Empty(selector.GetLines());
        selector.dialog.dialogLinesData = lines;
        Assert.Equal(new[] { "Three", "One" }, selector.GetLines().ConvertAll(l => l.line));

        SelectableDialogData data = Room.Data<SelectableDialogData>("Rumour");
        // With a value of 2, one run end after selection still leaves the dialog blocked, and the
        // second run end frees it.
        data.disableForNextRunsAfterSelection = 2;
        SelectableDialogInstance dialog = (SelectableDialogInstance)data.CreateInstance();
        dialog.OnDialogSelected();
        dialog.OnRunEnd();
        Assert.False(dialog.CanSelectDialog());
        dialog.OnRunEnd();
        Assert.True(dialog.CanSelectDialog());
        dialog.OnDialogRead();
        // Five run ends after OnDialogRead still leave the dialog unselectable.
        for (int i = 0; i < 5; i++)
        {
            dialog.OnRunEnd();
        }
        Assert.False(dialog.CanSelectDialog());
    }

    #endregion

    #region Cinematics

    // The game camera blended to the cinematic camera and back; the cinematic's director plays the timeline and stops at its end
    static (CustomTimelineCinematic, Camera, Camera) Cinematic(TimelineAsset timeline)
    {
        // isInCinematic is static and persists between tests, so it is reset before each cinematic
        // scene is built.
        CinematicManager.isInCinematic = false;
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<PauseManager>();
        managers.AddComponent<UIModuleManager>();
        CinematicManager cinematics = managers.AddComponent<CinematicManager>();
        cinematics.playerCamera = Room.Camera();
        CameraSwitching switching = managers.AddComponent<CameraSwitching>();
        // The game camera starts at the origin. The tests compare it with the cinematic camera
        // during the cinematic and with Vector3.zero afterwards.
        switching.gameCamera = new GameObject("GameCamera").AddComponent<Camera>();
        cinematics.cameraSwitching = switching;
        managers.SetActive(true);
        Camera cineCamera = new GameObject("CineCamera").AddComponent<Camera>();
        // The cinematic camera is put away from the origin, so the game camera matching it proves
        // the switch took place.
        cineCamera.transform.position = new Vector3(10f, 0f, -10f);
        PlayableDirector director = new GameObject("Cutscene").AddComponent<PlayableDirector>();
        director.playableAsset = timeline;
        // With DirectorWrapMode.None the director stops at the end of its timeline instead of
        // looping or holding. This lets the cinematic end.
        director.extrapolationMode = DirectorWrapMode.None;
        CustomTimelineCinematic cine = director.gameObject.AddComponent<CustomTimelineCinematic>();
        cine.playableDirectors = new[] { director };
        return (cine, switching.gameCamera, cineCamera);
    }

    [Fact]
    public void ACinematicLocksInputRunsItsSignalsFromItsTimelineAndGivesTheCameraBackAtItsEnd()
    {
        TimelineAsset timeline = Room.Data<TimelineAsset>("Intro");
        SignalTrack track = timeline.CreateTrack<SignalTrack>("Signals");
        // The show marker fires at 0.3 s and the hide marker at 0.8 s. The checks at 0.4 s fall
        // between them, and the final ones at 1.1 s come after both.
        SignalEmitter show = track.CreateMarker<SignalEmitter>(0.3d), hide = track.CreateMarker<SignalEmitter>(0.8d);
        show.asset = Room.Data<SignalAsset>("ShowBoss");
        hide.asset = Room.Data<SignalAsset>("HideBoss");
        (CustomTimelineCinematic cine, Camera gameCamera, Camera cineCamera) = Cinematic(timeline);
        GameObject bossBar = new GameObject("BossBar");
        bossBar.AddComponent<UIModule>().moduleName = "Boss";
        // The boss bar starts inactive, so activeSelf turning true shows the module was displayed
        // by name.
        bossBar.SetActive(false);
        // The receiver's reactions, as the cutscene's inspector binds them
        SignalReceiver receiver = cine.gameObject.AddComponent<SignalReceiver>();
        TimelineDisplayUIModuleSignal modules = cine.gameObject.AddComponent<TimelineDisplayUIModuleSignal>();
        TimelineGameActions actions = cine.gameObject.AddComponent<TimelineGameActions>();
        AddGlobalFlagAction met = Room.Data<AddGlobalFlagAction>("BossMet");
        met.globalFlagType = GlobalFlagsHandler.GlobalFlagType.Manager;
        met.flagsToAdd.Add(Room.Flag("FLAG_BOSS_MET"));
        actions.toDo = new GameAction[] { met };
        UnityEvent onShow = new UnityEvent(), onHide = new UnityEvent();
        // The show signal both displays the module and runs the game actions, which is how the
        // flag gets added.
        onShow.AddListener(() => modules.DisplayUIModule("Boss"));
        onShow.AddListener(actions.DoActions);
        onHide.AddListener(() => modules.HideUIModule("Boss"));
        receiver.AddReaction(show.asset, onShow);
        receiver.AddReaction(hide.asset, onHide);
        // The signal track must be bound to the receiver on the director, or the emitters reach
        // nothing.
        cine.GetComponent<PlayableDirector>().SetGenericBinding(track, receiver);

        CinematicManager.StartCinematic(cine, cineCamera, false, false, 0.2f, 0.2f);
        EngineLoop.Run(0.4f);
        Assert.True(InputHandlerHelper.NoInput);
        Assert.Equal(cineCamera.transform.position, gameCamera.transform.position);
        Assert.True(bossBar.activeSelf);
        Assert.True(met.flagsToAdd[0].ExistInList(GlobalFlagsHandler.singleton.managersFlags));
        // At 1.1 s in total, both markers have passed and the cinematic has ended. Input is
        // unlocked, the bar is hidden and the game camera is back at the origin.
        EngineLoop.Run(0.7f);

        Assert.False(CinematicManager.isInCinematic || InputHandlerHelper.NoInput);
        Assert.False(bossBar.activeSelf);
        Assert.Equal(Vector3.zero, gameCamera.transform.position);
    }

    [Fact]
    public void ACinematicOfTwoDirectorsHoldsThePlayersUntilItsLongerTimelineEnds()
    {
        TimelineAsset sky = Room.Data<TimelineAsset>("Sky"), intro = Room.Data<TimelineAsset>("Intro");
        // The sky timeline's only marker is at 0.2 s and the intro's is at 0.8 s, so the two
        // directors end at different times.
        sky.CreateTrack<SignalTrack>("Signals").CreateMarker<SignalEmitter>(0.2d);
        intro.CreateTrack<SignalTrack>("Signals").CreateMarker<SignalEmitter>(0.8d);
        (CustomTimelineCinematic cine, Camera gameCamera, Camera cineCamera) = Cinematic(intro);
        PlayableDirector skyDirector = new GameObject("SkyCutscene").AddComponent<PlayableDirector>();
        (skyDirector.playableAsset, skyDirector.extrapolationMode) = (sky, DirectorWrapMode.None);
        cine.playableDirectors = new[] { skyDirector, cine.GetComponent<PlayableDirector>() };

        CinematicManager.StartCinematic(cine, cineCamera, true, true, 0f, 0f);
        // At 0.5 s the sky director's marker is past, but the cinematic still holds. It waits on
        // the intro director.
        EngineLoop.Run(0.5f);
        Assert.True(CinematicManager.isInCinematic && InputHandlerHelper.NoInput);
        // At 1.0 s in total the intro's 0.8 s marker has also passed, and the cinematic has
        // released the players.
        EngineLoop.Run(0.5f);

        Assert.False(CinematicManager.isInCinematic || InputHandlerHelper.NoInput);
        Assert.Equal(Vector3.zero, gameCamera.transform.position);
    }

    #endregion

    #region UI modules

    // Hidden without the instant flag, a module with a fade leaves itself to its animator; one without goes at once
    [Fact]
    public void AModuleFoundByNameIsShownAndHiddenThroughItsFadeWhenItHasOne()
    {
        new GameObject("UI").AddComponent<UIModuleManager>();
        // Only the pause module gets an animator, so it is the fade case and the map is the
        // immediate one.
        UIModule map = new GameObject("Map").AddComponent<UIModule>(), pause = new GameObject("PauseMenu").AddComponent<UIModule>();
        pause.moduleName = "Pause";
        pause.fadeAnimator = pause.gameObject.AddComponent<Animator>();
        map.gameObject.SetActive(false);
        pause.gameObject.SetActive(false);

        UIModuleManager.singleton.DisplayModule("Map", false);
        UIModuleManager.singleton.DisplayModule("Pause", false);
        // Displaying the map activates it and sets IsDisplay. Displaying the pause module sets its
        // animator's "Display" bool.
        Assert.True(map.gameObject.activeSelf && map.IsDisplay && pause.fadeAnimator.GetBool("Display"));
        UIModuleManager.singleton.HideModule("Map", false);
        UIModuleManager.singleton.HideModule("Pause", false);

        Assert.False(map.gameObject.activeSelf);
        // On hiding, the pause object stays active, with IsDisplay false and the "Display" bool
        // cleared. The map object is deactivated at once.
        Assert.True(pause.gameObject.activeSelf);
        Assert.False(pause.IsDisplay || pause.fadeAnimator.GetBool("Display"));
    }

    [Fact]
    public void AStatusOnThePlayerShowsItsIconOnTheHudUntilItEnds()
    {
        RunScene();
        GameObject icon = new GameObject("EffectIcon");
        EffectFeedbackIconUI iconUI = icon.AddComponent<EffectFeedbackIconUI>();
        iconUI.backgroundImage = icon.AddComponent<Image>();
        iconUI.cooldownImage = new GameObject("Cooldown").AddComponent<Image>();
        iconUI.timerImage = new GameObject("Timer").AddComponent<Image>();
        // The timer image is a child of the icon, so it is part of the prefab copy. The cooldown
        // image stays outside the icon.
        iconUI.timerImage.transform.SetParent(icon.transform);
        icon.AddComponent<PooledObject>();
        // The prefab is registered under the same key that hud.module points to, so the HUD loads
        // this icon.
        Addressables.Register("effect-icon", Room.Prefab(icon));
        EffectFeedbackUIManager hud = new GameObject("EffectFeedbacks").AddComponent<EffectFeedbackUIManager>();
        hud.module = new MagicAsset("effect-icon");
        hud.feedbackHolder = hud.transform;
        UserControllableSimple player = Player();
        Statu_GameActionOverTimeBehaviorData poison = Room.Data<Statu_GameActionOverTimeBehaviorData>("Poison");
        // The status lasts one second, which sets the timer's expected scale at the half-second
        // check.
        poison.durationHandle.defaultValue = 1f;
        poison.displayHUDFeedback = true;
        poison.HUDIcon = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);

        player.controller.GetSpecificBehaviorOrNull<StatusBehavior>().RegisterEffect(poison);
        EngineLoop.Run(0.5f);
        EffectFeedbackIconUI shown = Assert.Single(hud.GetComponentsInChildren<EffectFeedbackIconUI>());
        Assert.Equal(poison.HUDIcon, shown.backgroundImage.sprite);
        // At 0.5 s into the 1 s status, the timer's x scale is 0.5, compared to one decimal place.
        Assert.Equal(0.5f, shown.timerImage.transform.localScale.x, 1);
        // The extra 0.6 s brings the total to 1.1 s, past the status's end, so the icon is gone
        // from the HUD.
        EngineLoop.Run(0.6f);

        Assert.Empty(hud.GetComponentsInChildren<EffectFeedbackIconUI>());
    }

    [Fact]
    public void AHurtEnemyShowsItsDamageAsANumberWhereItStands()
    {
        RunScene();
        GameObject damageText = new GameObject("DamageText");
        damageText.SetActive(false);
        FeedbackTextBehaviour feedbackText = damageText.AddComponent<FeedbackTextBehaviour>();
        feedbackText.text = damageText.AddComponent<TextMeshPro>();
        feedbackText.animator = damageText.AddComponent<Animator>();
        damageText.AddComponent<PooledObject>();
        // The text is registered under "damage-text", the key the display action's asset points
        // to.
        Addressables.Register("damage-text", Room.Prefab(damageText));
        OnHitDisplayDamageAction display = Room.Data<OnHitDisplayDamageAction>("DisplayDamage");
        display.damageDisplayAsset = new MagicAsset("damage-text");
        MagicCustomController enemy = Body("Enemy");
        // The display action runs on the enemy's receive-damage actions, so any hit shows a
        // number.
        enemy.GetComponent<DamageReceiver>().allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[] { display };
        Spawn(enemy);
        ApplyDamageSelfAction hurt = Room.Data<ApplyDamageSelfAction>("Hurt");
        hurt.damage = 7f;

        hurt.Action(enemy);
        // One step after the 7-point hit, exactly one number exists. Its text is 7 in the
        // configured damageFormat, and it stands at the enemy's (3, 1, 0).
        EngineLoop.Step();

        FeedbackTextBehaviour shown = Assert.Single(Object.FindObjectsOfType<FeedbackTextBehaviour>());
        Assert.Equal(7f.ToString(SingletonScriptableObject<DisplayDamageInfo>.Instance.damageFormat), shown.text.text);
        Assert.Equal(new Vector3(3f, 1f, 0f), shown.transform.position);
    }

    // A shop stand: its item's card shown to the player near, with the price and what the item gives; bought with the jump button
    [Fact]
    public void AShopItemShowsItsCardToThePlayerNearAndIsBoughtWithItsPrice()
    {
        RunScene();
        UserControllableSimple player = Player();
        // This gives 12 of collectible type 0 ("Gold"). After the 10-unit price, 2 must remain.
        PlayerData.instance.IncrementCollectibleCount(0, 0, 12);
        // The description term has a {0} placeholder for the value the item gives.
        I2.Loc.LocalizationManager.AddTerm("SHIELD_DESC", "English", "Gives {0} gems");
        BuyableItem shield = Room.Data<BuyableItem>("Shield");
        shield.descriptionTerm = "SHIELD_DESC";
        shield.price.Add(new BuyableItem.ItemPrice());
        shield.price[0].costHandle.defaultValue = 10;
        ChangeCollectibleAction gems = Room.Data<ChangeCollectibleAction>("Gems");
        // Type 1 is "Gems", and the item gives 3 of them on purchase.
        gems.collectibleType = 1;
        gems.value = 3;
        shield.behaviourList = new PlayerDataAction[] { gems };
        GameObject stand = new GameObject("Stand");
        stand.SetActive(false);
        stand.transform.position = new Vector3(3f, 1f, 0f);
        BoxCollider2D zone = stand.AddComponent<BoxCollider2D>();
        zone.isTrigger = true;
        // A 4 × 4 trigger at (3, 1) holds the player, who Body places at the same point.
        zone.size = new Vector2(4f, 4f);
        InputListener input = stand.AddComponent<InputListener>();
        input.inputNeeded = MagicInputName.Jump;
        input.showIcon = false;
        InGameShopItemUI card = new GameObject("Card").AddComponent<InGameShopItemUI>();
        card.costText = new[] { card.gameObject.AddComponent<Text>() };
        card.valueText = new[] { new GameObject("Value").AddComponent<Text>() };
        card.currencyImage = new Image[0];
        card.currencyValueImage = new[] { card.valueText[0].gameObject.AddComponent<Image>() };
        // The card starts hidden. Its later activeSelf therefore shows the player's presence
        // opened it.
        card.HideUI();
        InGameShopItemTrigger trigger = stand.AddComponent<InGameShopItemTrigger>();
        trigger.inputListerner = input;
        trigger.uiInfo = card;
        trigger.chooseAssociatedItem = true;
        trigger.selectedItem = shield;
        trigger.overrideShopListPerFlag = new InGameShopItemTrigger.FlagToInt[0];
        trigger.data = Room.Data<InputListenerTriggerData>("Shop");
        Spawn(stand.AddComponent<MagicCustomController>());
        EngineLoop.Run(0.1f);
        Assert.True(card.gameObject.activeSelf);
        // The price of 10 is shown as "0010" and the value of 3 as "03".
        Assert.Equal("0010", card.costText[0].text);
        Assert.Equal("03", card.valueText[0].text);

        // Button id 1 is the Jump action added in RunScene, which matches the listener's
        // inputNeeded.
        ReInput.players.GetPlayer(0).SetButton(1, true);
        EngineLoop.Run(0.1f);

        Assert.True(trigger.IsBuyed);
        Assert.False(card.gameObject.activeSelf);
        // 12 − 10 leaves 2 Gold, and the item's action adds 3 Gems.
        Assert.Equal(2, PlayerData.instance.GetCollectibleCount(0, 0));
        Assert.Equal(3, PlayerData.instance.GetCollectibleCount(0, 1));
    }

    #endregion
}
