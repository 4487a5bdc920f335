using System.Collections.Generic;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRunEvents;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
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
        GameObject text = new GameObject("StoryText");
        text.SetActive(false);
        DialogTextUI ui = text.AddComponent<DialogTextUI>();
        ui.dialogCanvasGroup = text.AddComponent<CanvasGroup>();
        ui.textMeshProRef = text.AddComponent<TMP_Text>();
        ui.testTextTyper = text.AddComponent<TextTyper>();
        ui.textScrollRect = text.AddComponent<ScrollRect>();
        GameObject next = new GameObject("Next");
        next.transform.SetParent(text.transform);
        ui.nextDialogIndicatorRef = next.AddComponent<Animator>();
        next.AddComponent<CanvasGroup>();
        DialogManagerUI manager = managers.AddComponent<DialogManagerUI>();
        manager.storyTextPrefab = Room.Prefab(text);
        return manager;
    }

    static DialogLinesData Lines(params string[] texts)
    {
        DialogLinesData lines = Room.Data<DialogLinesData>("Lines");
        foreach (string text in texts)
        {
            I2.Loc.LocalizationManager.AddTerm(text, "English", text);
            DialogLine line = new DialogLine { line = text };
            line.speaker.speakerPortrait = new AssetReferenceSprite("");
            lines.dialogLines.Add(line);
        }
        return lines;
    }

    // A scene whose run has started, as statuses and damage need
    static GameObject RunScene()
    {
        Room.Camera();
        Room.GameplaySettings();
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<ResourceLoader>();
        managers.AddComponent<GlobalStatusManager>();
        Dialogs(managers);
        MagicGameRunManager run = managers.AddComponent<MagicGameRunManager>();
        run.endOfRunData = Room.Data<GameRunManagerData>("RunData");
        managers.SetActive(true);
        run.StartRun();
        return managers;
    }

    // A controller that takes statuses and damage, as its prefab holds it
    static MagicCustomController Body(string name, params System.Type[] more)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        root.transform.position = new Vector3(3f, 1f, 0f);
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        controller.controllerType = name;
        ClassicHealthManager health = root.AddComponent<ClassicHealthManager>();
        health.allData.DefaultData = Room.Data<GenericHealthManagerData>(name + "Health");
        health.allData.DefaultData.maxLifeHandle.defaultValue = 20f;
        SimpleDeathManager death = root.AddComponent<SimpleDeathManager>();
        death.allData.DefaultData = Room.Data<SimpleDeathManagerData>(name + "Death");
        DamageReceiver receiver = root.AddComponent<DamageReceiver>();
        receiver.receiveDamageCol = root.AddComponent<BoxCollider2D>();
        receiver.allToDoOnReceiveDamage.DefaultData = Room.Data<OnReceiveDamageActionGroup>(name + "OnReceiveDamage");
        receiver.allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[0];
        receiver.allToDoOnDeath.DefaultData = receiver.allToDoOnReceiveDamage.DefaultData;
        health.deathManager = death;
        death.healthManager = health;
        death.damageReceiver = receiver;
        receiver.healthManager = health;
        StatusBehavior statuses = root.AddComponent<StatusBehavior>();
        statuses.deathManager = death;
        root.AddComponent<StatusFeedbackHandler>().statusManager = statuses;
        foreach (System.Type type in more)
        {
            root.AddComponent(type);
        }
        return controller;
    }

    static MagicCustomController Spawn(MagicCustomController controller)
    {
        controller.GetAllMagicBehaviours();
        controller.gameObject.SetActive(true);
        EngineLoop.Step();
        return controller;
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
        TextTyper typer = dialogs.GetComponentInChildren<TextTyper>(true);
        List<string> completed = new List<string>();
        dialogs.onLineCompleted += line => completed.Add(line.line + "/" + typer.CurrentText);

        dialogs.LaunchDialog(Lines("Hello", "Goodbye").dialogLines, false, 0.5f);
        EngineLoop.Run(3f);

        Assert.Equal(new[] { "Hello/Hello", "Goodbye/Goodbye" }, completed);
        Assert.False(dialogs.IsDialogActive());
    }

    [Fact]
    public void ALineSelectorTakesItsLinesByIndexFromItsLinesOrItsDialog()
    {
        DialogLinesData lines = Lines("One", "Two", "Three");
        DialogLineSelector selector = new DialogLineSelector { type = DialogLineSelector.EType.LINE_DATA, dialogLines = lines, indexList = new List<int> { 2, 0 } };
        Assert.Equal(new[] { "Three", "One" }, selector.GetLines().ConvertAll(l => l.line));

        selector.type = DialogLineSelector.EType.DIALOG_DATA;
        selector.dialog = Room.Data<BasicDialogData>("Dialog");
        Assert.Empty(selector.GetLines());
        selector.dialog.dialogLinesData = lines;
        Assert.Equal(new[] { "Three", "One" }, selector.GetLines().ConvertAll(l => l.line));
    }

    [Fact]
    public void ASelectedDialogRestsForItsRunsAndARereadOneNeverComesBack()
    {
        SelectableDialogData data = Room.Data<SelectableDialogData>("Rumour");
        data.disableForNextRunsAfterSelection = 2;
        SelectableDialogInstance dialog = (SelectableDialogInstance)data.CreateInstance();

        dialog.OnDialogSelected();
        dialog.OnRunEnd();
        Assert.False(dialog.CanSelectDialog());
        dialog.OnRunEnd();
        Assert.True(dialog.CanSelectDialog());

        dialog.OnDialogRead();
        for (int i = 0; i < 5; i++)
        {
            dialog.OnRunEnd();
        }
        Assert.False(dialog.CanSelectDialog());
        Assert.True(dialog.IsDialogRead);
    }

    #endregion

    #region Cinematics

    // The cinematic camera pose, the game camera blended to it and back, and the cinematic whose director plays the timeline
    static (CustomTimelineCinematic, Camera, Camera) Cinematic(TimelineAsset timeline, params PlayableDirector[] more)
    {
        CinematicManager.isInCinematic = false;
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<PauseManager>();
        managers.AddComponent<UIModuleManager>();
        CinematicManager cinematics = managers.AddComponent<CinematicManager>();
        cinematics.playerCamera = Room.Camera();
        CameraSwitching switching = managers.AddComponent<CameraSwitching>();
        switching.gameCamera = new GameObject("GameCamera").AddComponent<Camera>();
        cinematics.cameraSwitching = switching;
        managers.SetActive(true);
        Camera cineCamera = new GameObject("CineCamera").AddComponent<Camera>();
        cineCamera.transform.position = new Vector3(10f, 0f, -10f);

        GameObject cutscene = new GameObject("Cutscene");
        PlayableDirector director = cutscene.AddComponent<PlayableDirector>();
        director.playableAsset = timeline;
        director.extrapolationMode = DirectorWrapMode.None;
        CustomTimelineCinematic cine = cutscene.AddComponent<CustomTimelineCinematic>();
        cine.playableDirectors = new List<PlayableDirector>(more) { director }.ToArray();
        return (cine, switching.gameCamera, cineCamera);
    }

    [Fact]
    public void ACinematicLocksInputRunsItsSignalsFromItsTimelineAndGivesTheCameraBackAtItsEnd()
    {
        TimelineAsset timeline = Room.Data<TimelineAsset>("Intro");
        SignalTrack track = timeline.CreateTrack<SignalTrack>("Signals");
        SignalEmitter showBoss = track.CreateMarker<SignalEmitter>(0.3d), hideBoss = track.CreateMarker<SignalEmitter>(0.8d);
        showBoss.asset = Room.Data<SignalAsset>("ShowBoss");
        hideBoss.asset = Room.Data<SignalAsset>("HideBoss");
        (CustomTimelineCinematic cine, Camera gameCamera, Camera cineCamera) = Cinematic(timeline);
        GameObject bossBar = new GameObject("BossBar");
        bossBar.AddComponent<UIModule>().moduleName = "Boss";
        bossBar.SetActive(false);
        // The receiver's reactions, as the cutscene's inspector binds them
        SignalReceiver receiver = cine.gameObject.AddComponent<SignalReceiver>();
        TimelineDisplayUIModuleSignal modules = cine.gameObject.AddComponent<TimelineDisplayUIModuleSignal>();
        TimelineGameActions actions = cine.gameObject.AddComponent<TimelineGameActions>();
        AddGlobalFlagAction flagAction = Room.Data<AddGlobalFlagAction>("BossMet");
        flagAction.globalFlagType = GlobalFlagsHandler.GlobalFlagType.Manager;
        flagAction.flagsToAdd.Add(Room.Flag("FLAG_BOSS_MET"));
        actions.toDo = new GameAction[] { flagAction };
        UnityEvent onShow = new UnityEvent(), onHide = new UnityEvent();
        onShow.AddListener(() => modules.DisplayUIModule("Boss"));
        onShow.AddListener(actions.DoActions);
        onHide.AddListener(() => modules.HideUIModule("Boss"));
        receiver.AddReaction(showBoss.asset, onShow);
        receiver.AddReaction(hideBoss.asset, onHide);
        cine.GetComponent<PlayableDirector>().SetGenericBinding(track, receiver);

        CinematicManager.StartCinematic(cine, cineCamera, false, false, 0.2f, 0.2f);
        EngineLoop.Run(0.4f);
        Assert.True(InputHandlerHelper.NoInput);
        Assert.Equal(cineCamera.transform.position, gameCamera.transform.position);
        Assert.True(bossBar.activeSelf);
        Assert.True(flagAction.flagsToAdd[0].ExistInList(GlobalFlagsHandler.singleton.managersFlags));
        EngineLoop.Run(0.7f);

        Assert.False(CinematicManager.isInCinematic);
        Assert.False(InputHandlerHelper.NoInput);
        Assert.False(bossBar.activeSelf);
        Assert.Equal(Vector3.zero, gameCamera.transform.position);
    }

    // An empty director slot left in the cinematic's list does not keep it from ending
    [Fact]
    public void ACinematicWithAnEmptyDirectorSlotStillEndsAndBlendsTheCameraBack()
    {
        TimelineAsset timeline = Room.Data<TimelineAsset>("Short");
        timeline.CreateTrack<SignalTrack>("Signals").CreateMarker<SignalEmitter>(0.2d);
        (CustomTimelineCinematic cine, Camera gameCamera, Camera cineCamera) = Cinematic(timeline, new PlayableDirector[] { null });

        CinematicManager.StartCinematic(cine, cineCamera, true, true, 0f, 0f);
        EngineLoop.Run(0.1f);
        Assert.Equal(cineCamera.transform.position, gameCamera.transform.position);
        EngineLoop.Run(0.3f);

        Assert.False(CinematicManager.isInCinematic);
        Assert.Equal(Vector3.zero, gameCamera.transform.position);
    }

    #endregion

    #region UI modules

    // Hidden without an instant flag, a module with a fade leaves itself to its animator; without one it goes at once
    [Fact]
    public void AModuleFoundByNameIsShownAndHiddenThroughItsFadeWhenItHasOne()
    {
        new GameObject("UI").AddComponent<UIModuleManager>();
        UIModule map = new GameObject("Map").AddComponent<UIModule>();
        UIModule pause = new GameObject("PauseMenu").AddComponent<UIModule>();
        pause.moduleName = "Pause";
        pause.fadeAnimator = pause.gameObject.AddComponent<Animator>();
        map.gameObject.SetActive(false);
        pause.gameObject.SetActive(false);

        UIModuleManager.singleton.DisplayModule("Map", false);
        UIModuleManager.singleton.DisplayModule("Pause", false);
        Assert.True(map.gameObject.activeSelf && map.IsDisplay);
        Assert.True(pause.fadeAnimator.GetBool("Display"));
        UIModuleManager.singleton.HideModule("Map", false);
        UIModuleManager.singleton.HideModule("Pause", false);

        Assert.False(map.gameObject.activeSelf);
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
        iconUI.cooldownImage.transform.SetParent(icon.transform);
        iconUI.timerImage.transform.SetParent(icon.transform);
        icon.AddComponent<PooledObject>();
        Addressables.Register("effect-icon", Room.Prefab(icon));
        EffectFeedbackUIManager hud = new GameObject("EffectFeedbacks").AddComponent<EffectFeedbackUIManager>();
        hud.module = new MagicAsset("effect-icon");
        hud.feedbackHolder = hud.transform;
        MagicCustomController player = Body("Player", typeof(UserControllableSimple));
        player.GetComponent<UserControllableSimple>().allData.DefaultData = Room.Data<UserControllableData>("User");
        Spawn(player);
        Statu_GameActionOverTimeBehaviorData poison = Room.Data<Statu_GameActionOverTimeBehaviorData>("Poison");
        poison.durationHandle.defaultValue = 1f;
        poison.displayHUDFeedback = true;
        poison.HUDIcon = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);

        player.GetSpecificBehaviorOrNull<StatusBehavior>().RegisterEffect(poison);
        EngineLoop.Run(0.5f);
        EffectFeedbackIconUI shown = Assert.Single(hud.GetComponentsInChildren<EffectFeedbackIconUI>());
        Assert.Equal(poison.HUDIcon, shown.backgroundImage.sprite);
        Assert.Equal(0.5f, shown.timerImage.transform.localScale.x, 1);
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
        Addressables.Register("damage-text", Room.Prefab(damageText));
        OnHitDisplayDamageAction display = Room.Data<OnHitDisplayDamageAction>("DisplayDamage");
        display.damageDisplayAsset = new MagicAsset("damage-text");
        MagicCustomController enemy = Body("Enemy");
        enemy.GetComponent<DamageReceiver>().allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[] { display };
        Spawn(enemy);
        ApplyDamageSelfAction hurt = Room.Data<ApplyDamageSelfAction>("Hurt");
        hurt.damage = 7f;

        hurt.Action(enemy);
        EngineLoop.Step();

        FeedbackTextBehaviour shown = Assert.Single(Object.FindObjectsOfType<FeedbackTextBehaviour>());
        Assert.Equal(7f.ToString(SingletonScriptableObject<DisplayDamageInfo>.Instance.damageFormat), shown.text.text);
        Assert.Equal(new Vector3(3f, 1f, 0f), shown.transform.position);
    }

    #endregion
}
