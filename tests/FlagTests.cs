/*
 * Exercises flag handling: controller and global flags choosing which SurprisedData a
 * SurprisedHandler exposes as CurrentData, resetting global flags, per-controller-type flags,
 * delayed ChangeGlobalFlagState actions, flag triggers and AddGlobalFlagAtStart. Enemy builds a
 * controller whose handler falls back to data named default, DataFor appends flag-to-data couples
 * to it, and the tests activate the controller only after its couples are set. The constructor
 * creates managers for every test after the base class has reset the loop.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FlagTests : EngineTest
{
    /// <summary>
    /// The base constructor runs first and resets the loop, so every test starts with fresh
    /// managers.
    /// </summary>
    public FlagTests()
    {
        Room.Managers();
    }

    /// <summary>
    /// Appends rather than replaces: the current couples are copied into a list, the new pair added
    /// last and the array written back, so couple order follows call order.
    /// </summary>
    private static SurprisedData DataFor(SurprisedHandler handler, Flag flag, string name)
    {
        SurprisedData data = Room.Data<SurprisedData>(name);
        List<SurprisedHandler.SurprisedCouple> couples = new List<SurprisedHandler.SurprisedCouple>(handler.allData.flagToDataCouples);
        couples.Add(new SurprisedHandler.SurprisedCouple { flag = flag, data = data });
        handler.allData.flagToDataCouples = couples.ToArray();
        return data;
    }

    /// <summary>
    /// The true argument makes GetComponentInChildren include inactive children, since the tests
    /// activate the controller only afterwards; the default data is named default, the name the
    /// asserts expect when no couple matches.
    /// </summary>
    private static SurprisedHandler Enemy(string controllerType, out MagicCustomController controller)
    {
        controller = Room.Controller("Enemy", controllerType, typeof(SurprisedHandler));
        SurprisedHandler handler = controller.GetComponentInChildren<SurprisedHandler>(true);
        handler.allData.DefaultData = Room.Data<SurprisedData>("default");
        return handler;
    }

    [Fact]
    public void TheControllerFlagsPickTheBehaviorData()
    {
        Room.Camera();
        SurprisedHandler handler = Enemy("None", out MagicCustomController controller);
        Flag angry = Room.Flag("ANGRY");
        SurprisedData angryData = DataFor(handler, angry, "angry");
        // Before any flag is added, CurrentData must be the default.
        controller.gameObject.SetActive(true);
        Assert.Equal("default", handler.allData.CurrentData.name);

        // Adding the flag must switch CurrentData to the angry data at once, with no loop step,
        // and removing it must switch back.
        controller.AddFlag(angry);
        Assert.Same(angryData, handler.allData.CurrentData);
        Assert.True(controller.ContainsFlag(angry));

        controller.RemoveFlag(angry);
        Assert.Equal("default", handler.allData.CurrentData.name);
    }

    [Fact]
    public void GlobalFlagsReachEveryControllerAndTheFirstMatchingCoupleWins()
    {
        Room.Camera();
        SurprisedHandler handler = Enemy("None", out MagicCustomController controller);
        Flag night = Room.Flag("NIGHT");
        Flag rain = Room.Flag("RAIN");
        SurprisedData nightData = DataFor(handler, night, "night");
        DataFor(handler, rain, "rain");
        controller.gameObject.SetActive(true);

        // Flags arrive as rain then night, but night was coupled first, so its data must win:
        // couple order, not flag order, decides.
        SingletonMagic<GlobalFlagsHandler>.singleton.AddFlags(Room.Flags(rain, night));
        Assert.Same(nightData, handler.allData.CurrentData);

        // The static ResetGlobalFlags must empty the list and bring the handler back to its
        // default.
        GlobalFlagsHandler.ResetGlobalFlags();
        Assert.Equal("default", handler.allData.CurrentData.name);
        Assert.Empty(SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);
    }

    [Fact]
    public void ResetKeepsTheFlagsThatAreNotResetable()
    {
        Room.Camera();
        Flag story = Room.Flag("STORY");
        // Only STORY is marked not resetable, so after the reset the list must hold exactly STORY.
        story.resetable = false;
        Flag run = Room.Flag("RUN");

        SingletonMagic<GlobalFlagsHandler>.singleton.AddFlags(Room.Flags(story, run));
        GlobalFlagsHandler.ResetGlobalFlags();

        Assert.Equal(new[] { story }, SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);
    }

    [Fact]
    public void AControllerTypeGetsTheFlagsOfItsType()
    {
        // The category list is registered before any controller is created, giving Enemy and
        // Player as its categories.
        RegisterControllerCategoryList categories = Room.Data<RegisterControllerCategoryList>("RegisterControllerCategoryList");
        categories.allCategories = new List<string> { "Enemy", "Player" };
        Resources.Register("RegisterControllerCategoryList", categories);
        Room.Camera();
        SurprisedHandler enemyHandler = Enemy("Enemy", out MagicCustomController enemy);
        SurprisedHandler playerHandler = Enemy("Player", out MagicCustomController player);
        Flag boss = Room.Flag("BOSS_ROOM");
        SurprisedData enemyData = DataFor(enemyHandler, boss, "boss room");
        // Both handlers couple BOSS_ROOM to data, so only the type-scoped flag can leave the
        // player on its default.
        DataFor(playerHandler, boss, "boss room");
        enemy.gameObject.SetActive(true);
        player.gameObject.SetActive(true);
        EngineLoop.Step();

        ChangeGlobalFlagState action = ScriptableObject.CreateInstance<ChangeGlobalFlagState>();
        action.type = ChangeGlobalFlagState.Type.PerControllerTypeGlobalFlag;
        action.specificControllerTypeKey = "Enemy";
        action.flagToCheck.Add(boss);
        // Run with the enemy as caller, type PerControllerTypeGlobalFlag and key Enemy, the flag
        // must reach only the Enemy-type controller and be recorded under ControllerType for
        // Enemy.
        action.Action(enemy);

        Assert.Same(enemyData, enemyHandler.allData.CurrentData);
        Assert.Equal("default", playerHandler.allData.CurrentData.name);
        Assert.True(SingletonMagic<GlobalFlagsHandler>.singleton.CheckFlag(boss, GlobalFlagsHandler.GlobalFlagType.ControllerType, "Enemy"));
    }

    [Fact]
    public void ADelayedFlagChangeWaitsForItsDelay()
    {
        Room.Camera();
        Flag alarm = Room.Flag("ALARM");
        ChangeGlobalFlagState action = ScriptableObject.CreateInstance<ChangeGlobalFlagState>();
        action.flagToCheck.Add(alarm);
        action.delay = 1f;

        // The cast selects the MonoBehaviour overload with no caller; after 0.5 s of a 1 s delay
        // the flag must be absent, and after 1.1 s in all it must be present.
        action.Action((MonoBehaviour)null);
        EngineLoop.Run(0.5f);
        Assert.DoesNotContain(alarm, SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);
        EngineLoop.Run(0.6f);
        Assert.Contains(alarm, SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);
    }

    [Fact]
    public void TriggersAddFlagsWhenTheRightObjectEnters()
    {
        Room.Camera();
        Flag visited = Room.Flag("VISITED");
        Flag key = Room.Flag("KEY");

        GameObject zone = new GameObject("Zone");
        zone.AddComponent<BoxCollider2D>().isTrigger = true;
        AddGlobalFlagTrigger globalTrigger = zone.AddComponent<AddGlobalFlagTrigger>();
        globalTrigger.flagsToAdd.Add(visited);
        globalTrigger.globalFlagType = GlobalFlagsHandler.GlobalFlagType.All;
        // The zone reacts only to objects tagged Player and adds VISITED with GlobalFlagType.All.
        globalTrigger.tagToReact = new List<string> { "Player" };

        MagicCustomController chest = Room.Controller("Chest", "None", typeof(UnlockFlagTrigger));
        chest.GetComponentInChildren<UnlockFlagTrigger>(true).flags.Add(key);
        // The chest's UnlockFlagTrigger gets its own trigger collider on the trigger's object,
        // plus the KEY flag it should give.
        chest.GetComponentInChildren<UnlockFlagTrigger>(true).gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        chest.gameObject.SetActive(true);

        MagicCustomController player = Room.Controller("Player", "None");
        player.gameObject.tag = "Player";
        player.gameObject.AddComponent<BoxCollider2D>();
        player.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // At x = 10 the player is well clear of the zone's default 1 × 1 box, so the first run
        // must add no flag.
        player.transform.position = new Vector3(10f, 0f, 0f);
        player.gameObject.SetActive(true);
        EngineLoop.Run(0.1f);
        Assert.Empty(SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);

        // At the origin the zone must add VISITED and deactivate its own object, and the chest's
        // trigger must give the player KEY.
        player.transform.position = Vector3.zero;
        EngineLoop.Run(0.1f);

        Assert.Contains(visited, SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);
        Assert.False(zone.activeSelf);
        Assert.True(player.ContainsFlag(key));
    }

    [Fact]
    public void AddGlobalFlagAtStartAddsItsFlagsOnStart()
    {
        Room.Camera();
        Flag level = Room.Flag("LEVEL_1");
        // One loop step must run Start, putting LEVEL_1 under Manager scope and into
        // FlagCatList.GlobalAndManagerFlags.
        AddGlobalFlagAtStart atStart = new GameObject("Level").AddComponent<AddGlobalFlagAtStart>();
        atStart.flagsToAdd.Add(level);
        atStart.globalFlagType = GlobalFlagsHandler.GlobalFlagType.Manager;

        EngineLoop.Step();

        Assert.True(SingletonMagic<GlobalFlagsHandler>.singleton.CheckFlag(level, GlobalFlagsHandler.GlobalFlagType.Manager));
        Assert.Contains(level, FlagCategoryList.FlagCatList.GlobalAndManagerFlags);
    }
}
