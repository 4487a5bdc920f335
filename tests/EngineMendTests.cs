/*
 * Checks game behaviours against the engine the tests run on: serialized dictionary data surviving
 * Object.Instantiate, an attack asset's actions reaching the fight component, nested trigger zones
 * driving sound parameters, the hook's line renderer, a PlayableDirector playing a dialog clip,
 * and a key press closing a dialog. Each test builds its scene with Room helpers, then either
 * advances time with EngineLoop.Run or calls methods directly, and asserts on component state. The
 * EngineTest base resets the loop before and after every test, so objects made here don't carry
 * over to the next fact.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

// What the game's jobs need of the stand-in engine
public class EngineMendTests : EngineTest
{
    #region Objects and serialized defaults

    [Fact]
    public void AFirstMadeFlagKeepsItsEntryInTheFlagToPooledList()
    {
        Flag weapon = Room.Flag("Sword");
        FlagLoads loads = ScriptableObject.CreateInstance<FlagLoads>();
        loads.Add(weapon, "sword-prefab");

        // The flag's entry lives in allData under a SerializableFlag key, so the copy made by
        // Object.Instantiate must still answer GetData for the same flag with exactly one asset
        // carrying the given guid.
        FlagLoads loaded = Object.Instantiate(loads);

        Assert.Equal("sword-prefab", Assert.Single(loaded.GetData(weapon)).Guid);
    }

    // As the editor's GenerateData fills it
    public class FlagLoads : FlagToPooledList
    {
        /// <summary>
        /// Each call stores a fresh one-element list, so the entry for the flag holds a single
        /// MagicAsset.
        /// </summary>
        public void Add(Flag flag, string guid) => allData[new SerializableFlag(flag)] = new List<MagicAsset> { new MagicAsset(guid) };
    }

    [Fact]
    public void AnAttackMadeAsAnAssetIsPerformedWithItsActions()
    {
        MagicCustomController hero = Room.Controller("Hero", "None", typeof(ClassicFightComponent));
        ClassicFightComponent fight = hero.GetSpecificBehaviorOrNull<ClassicFightComponent>();
        Attack attack = Room.Data<Attack>("Slash");
        attack.allData.DefaultData.playAttackAnimation = false;
        GameAction onHit = Room.Data<DisableVisibilityAction>("Vanish");
        attack.allData.DefaultData.singleActionsToAdd.Add(onHit);

        // ChooseMe runs before PerformAttack; the action added to singleActionsToAdd must then be
        // listed in the fight's AdditionnalOnApplyDamageActions.
        attack.ChooseMe();
        fight.PerformAttack(attack);

        Assert.Contains(onHit, fight.AdditionnalOnApplyDamageActions);
    }

    #endregion

    #region Random

    [Fact]
    public void LeavingAnInnerZoneKeepsTheOuterZonesActionRunning()
    {
        // The managers object is created before the zones and their sound actions.
        new GameObject("Managers").AddComponent<DelayableManager>().gameObject.AddComponent<MagicAudio>();
        // Each zone's parameter is declared with the two values its action sets, Out and In.
        GameplaySoundParamsList.Instance.allCustomParams = new[]
        {
            new GameplaySoundParamsList.GameplaySoundParam { paramName = "OuterZone", possibleValues = new[] { "Out", "In" } },
            new GameplaySoundParamsList.GameplaySoundParam { paramName = "InnerZone", possibleValues = new[] { "Out", "In" } }
        };
        // Both boxes are centred at the origin, so the outer one spans −5 to 5 and the inner −1 to
        // 1; a walker at x = 4 is inside the outer zone only.
        Zone("OuterZone", 10f);
        Zone("InnerZone", 2f);
        GameObject walker = new GameObject("Walker");
        walker.AddComponent<BoxCollider2D>();
        // The kinematic Rigidbody2D lets the walker's collider raise trigger events against the
        // static trigger boxes.
        walker.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

        // The first run finds the walker, still at the origin, inside both zones; after the move
        // the second run must fire only the inner zone's exit, setting InnerZone to Out while
        // OuterZone stays In.
        EngineLoop.Run(0.1f);
        walker.transform.position = new Vector3(4f, 0f, 0f);
        EngineLoop.Run(0.1f);

        Assert.Equal("In", GameplaySoundParamsManager.GetCustomParamValue("OuterZone"));
        Assert.Equal("Out", GameplaySoundParamsManager.GetCustomParamValue("InnerZone"));
    }

    /// <summary>
    /// Builds a trigger box whose TriggerActionListAll starts its updatable action on enter and
    /// ends it on exit, with checkTag off so any collider counts; the action sets the same-named
    /// sound parameter to In and, at its end, to Out.
    /// </summary>
    static void Zone(string param, float size)
    {
        GameObject zoneObject = new GameObject(param);
        zoneObject.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        zoneObject.GetComponent<BoxCollider2D>().isTrigger = true;
        TriggerActionListAll zone = zoneObject.AddComponent<TriggerActionListAll>();
        zone.triggerType = TriggerActionList.TriggerType.OnTriggerEnter;
        zone.triggerTypeExit = TriggerActionList.TriggerType.OnTriggerExit;
        zone.checkTag = false;
        UpdatableChangeGameplaySoundParamAction sound = Room.Data<UpdatableChangeGameplaySoundParamAction>(param);
        sound.paramToChange = param;
        sound.ValueToSet = "In";
        sound.ValueToSetAtEnd = "Out";
        zone.UpdatableGameAction.updatableGameAction.Add(sound);
    }

    #endregion

    #region Rendering

    [Fact]
    public void TheHookRopeFollowsTheHookAndIsClearedWhenTheHookIsDisabled()
    {
        HookManager hook = new GameObject("Hook").AddComponent<HookManager>();
        hook.lineRend = hook.gameObject.AddComponent<LineRenderer>();
        hook.hookObject = new GameObject("HookObject");
        hook.hookObject.transform.SetParent(hook.transform);
        hook.hookObject.transform.localPosition = new Vector3(2f, 1f, 0f);
        hook.allData.DefaultData = Room.Data<HookManagerData>("Hook");
        hook.allData.DefaultData.maxLaunchHookObjDuration = 1f;

        // hookObject is a child at local (2, 1, 0) of a hook at the origin, so that is also its
        // world position, which must become line point 1.
        hook.UpdateHookObject();
        Assert.Equal(new Vector3(2f, 1f, 0f), hook.lineRend.GetPosition(1));

        // Disabling the behaviour must reset the rope's end point to zero.
        hook.OnDisableBehavior();
        Assert.Equal(Vector3.zero, hook.lineRend.GetPosition(1));
    }

    #endregion

    #region Player loop: timelines and input

    [Fact]
    public void APlayingTimelineLaunchesItsDialogClip()
    {
        DialogManagerUI dialogs = DialogUI();
        TimelineDialogClip clip = Room.Data<TimelineDialogClip>("Dialog");
        clip.dialogParameters.dialogSelector.type = DialogLineSelector.EType.LINE_DATA;
        clip.dialogParameters.dialogSelector.dialogLines = Room.DialogLines("Hello");
        clip.dialogParameters.dialogSelector.indexList.Add(0);
        PlayableDirector director = new GameObject("Cutscene").AddComponent<PlayableDirector>();
        director.playableAsset = clip;

        // Half a second of loop time must both move director.time past 0.4 and open the dialog.
        director.Play();
        EngineLoop.Run(0.5f);

        Assert.True(dialogs.IsDialogActive());
        Assert.True(director.time > 0.4d);
    }

    [Fact]
    public void AKeyPressedBetweenFramesClosesTheDialogThatWaitsForIt()
    {
        DialogManagerUI dialogs = DialogUI();
        dialogs.LaunchDialog(Room.DialogLines("Hello").dialogLines, true);
        EngineLoop.Run(0.5f);
        Assert.True(dialogs.IsDialogActive());

        // The key goes down between two runs; the second run must read it through Input and close
        // the dialog launched above.
        Input.SetKey(KeyCode.Return, true);
        EngineLoop.Run(1f);

        Assert.False(dialogs.IsDialogActive());
    }

    // The dialog box of the game's UI scene, its text prefab as the UI artists build it
    static DialogManagerUI DialogUI()
    {
        // The object stays inactive while DialogManagerUI is added and its storyTextPrefab set, so
        // the component's activation callbacks run only once the prefab is in place.
        Room.Managers().AddComponent<MagicAudio>();
        Room.Camera();
        GameObject managerObject = new GameObject("Dialogs");
        managerObject.SetActive(false);
        DialogManagerUI manager = managerObject.AddComponent<DialogManagerUI>();
        manager.storyTextPrefab = Room.StoryTextPrefab();
        managerObject.SetActive(true);
        return manager;
    }

    #endregion
}
