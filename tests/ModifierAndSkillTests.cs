/*
 * Tests skills and global data modifiers on a player that Scene builds, and every test calls Scene
 * first. The player has a flag skill that turns a shield flag on for a set duration, a hook skill
 * that replaces it when a hook flag is set, and a state machine whose Hook state the hook drives.
 * Tests press buttons through the Rewired input scene and advance simulated time with EngineLoop.
 * They then read flags, handle values, gravity and active states. Tests that change the static
 * reversed-controllers list or the hardware controller array reset them at the end, so later tests
 * do not see those changes.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.StateMachine;
using Rewired;
using UnityEngine;
using Xunit;

public class ModifierAndSkillTests : EngineTest
{
    /// <summary>
    /// SkillAction is the index of the button that HoldSkill and ReleaseSkill press, which is the
    /// Skill action, the only name passed to Room.InputScene.
    /// </summary>
    const int Ground = Room.Ground, SkillAction = 0;

    /// <summary>
    /// These fields are filled in by Scene, so none of them holds anything until a test has called
    /// it.
    /// </summary>
    private Player input;
    private MagicCustomController player;
    private StateMachine states;
    private SkillsManager skills;
    private MagicAddFlagSkill flagSkill;
    private HookManager hook;
    private Flag shield, hookFlag;

    // A player built as the game's prefab with its skills: a flag skill by default, the hook when its flag is on; a ceiling up and right
    private void Scene()
    {
        input = Room.InputScene("Skill");
        // The ceiling's 4 by 1 box is centred at (2, 3), so its underside lies at y 2.5 between x
        // 0 and 4. It is on the Ground layer that the hook head's mask accepts.
        GameObject ceiling = new GameObject("Ceiling") { layer = Ground };
        ceiling.AddComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
        ceiling.transform.position = new Vector3(2f, 3f, 0f);

        GameObject root = new GameObject("Player");
        // The root stays inactive while its parts are added and wired. Unity wakes the components
        // only at SetActive(true), when every reference is already in place.
        root.SetActive(false);
        player = root.AddComponent<MagicCustomController>();
        player.controllerType = CustomControllerType.Player;
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        BaseControllerMovement move = root.AddComponent<BaseControllerMovement>();
        move.rotationHandler = root.transform;
        move.physicColComps = new Collider2D[] { root.AddComponent<BoxCollider2D>() };
        move.allData.DefaultData = Room.Data<ControllerMovementData>("Move");
        GravityHandlerData gravityData = Room.Data<GravityHandlerData>("Gravity");
        // The gravity tests compare against this custom gravity of 12, and its sign is what the
        // reverse rule flips.
        gravityData.customGravity = 12f;
        root.AddComponent<GenericGravityHandler>().allData.DefaultData = gravityData;
        root.AddComponent<UturnHandler>().allData.DefaultData = Room.Data<UturnHandlerData>("Uturn");
        root.AddComponent<UserControllableSimple>().allData.DefaultData = Room.Data<UserControllableData>("User");
        root.AddComponent<MagicInputHandler>();
        states = root.AddComponent<StateMachine>();
        // The first allStates entry is pointed back at this machine. Of the added states,
        // NormalMovement is the initial one, Hook is expected while the hook holds, and Stun is an
        // empty state that only serves as somewhere to leave Hook for.
        states.allStates[0].stateMachine = states;
        states.initialStateTag = StateNames.NormalMovement;
        Room.AddState(states, new EmptyState(), StateNames.NormalMovement);
        Room.AddState(states, new HookState(), StateNames.Hook);
        Room.AddState(states, new EmptyState(), StateNames.Stun);

        shield = Room.Flag("FLAG_SHIELD");
        AddFlagSkillData flagData = Room.Data<AddFlagSkillData>("Shield");
        flagData.toAdd = Room.Flags(shield);
        // Because the shield lasts 0.2 seconds, a 0.1 second hold still sees the flag while a 0.3
        // or 0.4 second hold does not, unless a modifier lengthens it. Every modifier expectation
        // below starts from this 0.2.
        flagData.duration.defaultValue = 0.2f;
        flagSkill = root.AddComponent<MagicAddFlagSkill>();
        flagSkill.allData.DefaultData = flagData;

        GameObject pivot = new GameObject("HookPivot");
        pivot.transform.SetParent(root.transform, false);
        hook = pivot.AddComponent<HookManager>();
        hook.lineRend = pivot.AddComponent<LineRenderer>();
        hook.hookObject = new GameObject("HookObject");
        hook.hookObject.transform.SetParent(pivot.transform, false);
        hook.hookObject.AddComponent<CircleCollider2D>().isTrigger = true;
        hook.hookCol = hook.hookObject.AddComponent<CollidingEnumerator>();
        // The mask 1 << Ground keeps only the Ground layer's bit, so the head reports the ceiling
        // and nothing else.
        hook.hookCol.mask = 1 << Ground;
        hook.hookCol.needToBePlayerOrControlled = false;
        HookManagerData hookData = Room.Data<HookManagerData>("Hook");
        // At 6 units per second the head can cover 4.2 units in the 0.7 seconds the hook tests
        // wait. The one second maximum hooked time, together with Leave, ends the swing inside the
        // later 1.2 second run.
        hookData.hookSpeed = hookData.speedWhenHooked = 6f;
        hookData.maxHookedDuration = 1f;
        hookData.atEndofTime = HookManagerData.BehaviorAtEndOfTime.Leave;
        hook.allData.DefaultData = hookData;

        hookFlag = Room.Flag("FLAG_SKILL_HOOK");
        skills = root.AddComponent<SkillsManager>();
        // The flag skill is the default. The single couple makes the hook the current skill
        // whenever the hook flag is on, which is how the tests swap skills with AddFlags.
        skills.allData.DefaultData = flagSkill;
        skills.allData.flagToDataCouples = new[] { new SkillsManager.Couple { flag = hookFlag, data = hook } };

        Room.LinkAsTheEditorDid(root);
        player.GetAllMagicBehaviours();
        root.SetActive(true);
        // This 0.1 second run lets the newly woken components settle before any test acts.
        EngineLoop.Run(0.1f);
    }

    // Holds the skill button for the given time, then tells whether the skill's flag is still on
    private bool HoldSkill(float seconds)
    {
        input.SetButton(SkillAction, true);
        EngineLoop.Run(seconds);
        // The flag is read at the end of the hold. A duration shorter than the hold and a cooldown
        // that swallowed the press both give false.
        return player.ContainsFlag(shield);
    }

    private void ReleaseSkill()
    {
        input.SetButton(SkillAction, false);
        // The single step lets the button's up state be read between two holds.
        EngineLoop.Step();
    }

    /// <summary>
    /// Builds a modifier asset that applies one operation and value to the named variable, with no
    /// random list and no flag filter. The controller types given become its type filter. With no
    /// types given, the modifier still reaches the Player controller, as the expected durations
    /// show, while one limited to Enemy does not.
    /// </summary>
    private static GlobalDataModifier Modifier(string variable, GlobalDataModifier.NumericOperation operation, float value, params string[] controllerTypes)
    {
        GlobalDataModifier modifier = Room.Data<GlobalDataModifier>(variable);
        modifier.randomListModifiers = new List<GlobalDataModifier.RandomListModifier>();
        modifier.modifiers = new List<GlobalDataModifier.VariableModifier> { new GlobalDataModifier.VariableModifier
        {
            touchedVariable = variable,
            floatVariable = new GlobalDataModifier.FloatVariableOperation { operation = operation, value = value },
            controllerTypeFilter = new List<string>(controllerTypes),
            controllerFlagsFilter = new List<Flag>()
        } };
        return modifier;
    }

    #region The jobs

    [Fact]
    public void AModifierAddedByItsActionLengthensTheSkillUntilItsRemovalActionTakesItOff()
    {
        Scene();
        // The +0.4 modifier lengthens the 0.2 second shield to 0.6, so the flag outlives a 0.4
        // second hold. Once the remove action takes off that same instance, the duration is 0.2
        // again and the same hold ends with the flag off.
        GlobalDataModifier longer = Modifier("SkillData/duration", GlobalDataModifier.NumericOperation.Addition, 0.4f);
        AddGlobalDataModifierAction add = Room.Data<AddGlobalDataModifierAction>("AddLonger");
        add.modifier = longer;
        add.Action(player);
        Assert.True(HoldSkill(0.4f));
        ReleaseSkill();

        RemoveGlobalDataModifierAction remove = Room.Data<RemoveGlobalDataModifierAction>("RemoveLonger");
        remove.modifier = longer;
        remove.Action(player);
        Assert.False(HoldSkill(0.4f));
    }

    [Fact]
    public void TheActiveSpecialRuleReversesTheGravityOfTheControllersItHolds()
    {
        Scene();
        GenericGravityHandler gravity = player.GetSpecificBehaviorOrNull<GenericGravityHandler>();
        // The reversed-controllers list is static, so the player is added before the rule is
        // enabled and removed at the end. Enabling the rule flips Scene's 12 to -12, and disabling
        // it gives 12 back.
        ReverseGravitySpecialRule.reversedControllers.Add(player);

        SpecialRules.singleton.EnableNewRule(SpecialRules.RuleType.ReverseGravitySpecialRule, new SpecialRules.SpecialRuleParameters());
        Assert.Equal(-12f, gravity.CustomGravity);

        SpecialRules.singleton.DisableRule(SpecialRules.RuleType.ReverseGravitySpecialRule, null);
        Assert.Equal(12f, gravity.CustomGravity);
        ReverseGravitySpecialRule.reversedControllers.Clear();
    }

    [Fact]
    public void ARuleTypeWithoutItsRuleLeavesTheRulesWorking()
    {
        Scene();
        GenericGravityHandler gravity = player.GetSpecificBehaviorOrNull<GenericGravityHandler>();
        ReverseGravitySpecialRule.reversedControllers.Add(player);

        // AlwaysFlyMode is enabled first. The assertion only requires that the reverse-gravity
        // rule enabled after it still brings gravity to -12 within the next 0.1 seconds.
        SpecialRules.singleton.EnableNewRule(SpecialRules.RuleType.AlwaysFlyMode, new SpecialRules.SpecialRuleParameters());
        SpecialRules.singleton.EnableNewRule(SpecialRules.RuleType.ReverseGravitySpecialRule, new SpecialRules.SpecialRuleParameters());
        EngineLoop.Run(0.1f);

        Assert.Equal(-12f, gravity.CustomGravity);
        ReverseGravitySpecialRule.reversedControllers.Clear();
    }

    [Fact]
    public void TheStatisticsOfTheMapAreKeptPerPlayerAtEachCheckpoint()
    {
        Scene();
        new GameObject("Statistics").AddComponent<StatisticsManager>();
        for (int i = 0; i < 4; i++)
        {
            // Each of the four static slots gets an entry whose index matches the slot, so the
            // player's input id finds one. The array is swapped for an empty one of length 4 at
            // the end.
            PlayerHardwareHandler.hardwareController[i] = new PlayerHardwareHandler.HardwareControllerAndInfo { index = i };
        }
        UserControllableSimple user = player.GetSpecificBehaviorOrNull<UserControllableSimple>();

        StatisticsManager.NewCheckpoint();

        PlayerHardwareHandler.HardwareControllerAndInfo hardware = PlayerHardwareHandler.hardwareController[user.PlayerInput.id];
        // NewCheckpoint keeps one value per hardware entry, giving 4. The value kept for this
        // player must be a different object from the live map data, so the checkpoint owns its own
        // copy.
        Assert.Equal(4, StatisticsManager.lastCheckpointStatsValues.Count);
        Assert.NotSame(StatisticsManager.lastCheckpointStatsValues[hardware], StatisticsManager.GetAllDataForCurrentMap(user));
        PlayerHardwareHandler.hardwareController = new PlayerHardwareHandler.HardwareControllerAndInfo[4];
    }

    [Fact]
    public void TheSkillsManagerRunsTheFlagSkillFromItsInput()
    {
        Scene();

        // With no hook flag the flag skill is current, so the press reaches it and the flag is on
        // at 0.1 seconds. Releasing and stepping is expected to turn it off before its 0.2 seconds
        // are up.
        Assert.True(HoldSkill(0.1f));

        ReleaseSkill();
        Assert.False(player.ContainsFlag(shield));
    }

    [Fact]
    public void TheHookSkillAttachesToTheCeilingSwingsThePlayerInTheHookStateThenLetsGo()
    {
        Scene();
        player.AddFlags(Room.Flags(hookFlag));
        // Use is called directly on the hook, which became current when the flag was added. After
        // 0.7 seconds the head has caught the ceiling and the machine is in Hook.
        skills.allData.CurrentData.Use();
        EngineLoop.Run(0.7f);
        Assert.True(hook.IsHookAttached());
        Assert.True(states.IsStateActive(StateNames.Hook));
        // The player swings on the rope at the length it had when the hook caught, from where it stood (the origin)
        Vector2 attach = hook.hookObject.transform.position;
        // The last argument is the number of decimal places compared, so the rope length must
        // match to 0.01.
        Assert.Equal(attach.magnitude, Vector2.Distance(player.transform.position, attach), 2);

        // A further 1.2 seconds goes past the one second hooked limit. With Leave, the head is
        // hidden and the machine is back in NormalMovement.
        EngineLoop.Run(1.2f);
        Assert.False(hook.hookObject.activeSelf);
        Assert.True(states.IsStateActive(StateNames.NormalMovement));
    }

    #endregion

    #region The rules

    [Fact]
    public void ModifiersStackOnAHandleFilteredByControllerAndComeOffOneByOne()
    {
        Scene();
        HandleFloat duration = flagSkill.allData.DefaultData.duration;
        GlobalDataModifierManager manager = SingletonMagic<GlobalDataModifierManager>.singleton;
        GlobalDataModifier plus = Modifier("SkillData/duration", GlobalDataModifier.NumericOperation.Addition, 0.4f);
        GlobalDataModifier half = Modifier("SkillData/duration", GlobalDataModifier.NumericOperation.Percent, 50f);
        GlobalDataModifier enemiesOnly = Modifier("SkillData/duration", GlobalDataModifier.NumericOperation.Set, 5f, CustomControllerType.Enemy);
        // Because half is permanent, ClearCurrentModifiers keeps it while taking plus off.
        // enemiesOnly would set the value to 5, but its Enemy filter keeps it away from the Player
        // controller.
        half.permanentModifier = true;

        manager.AddModifier(plus);
        manager.AddModifier(half);
        manager.AddModifier(enemiesOnly);
        // The expected 0.7 is the 0.2 base plus 0.4 plus half of the 0.2 base. A percentage taken
        // from the summed 0.6 would give 0.3 or 0.9 instead.
        Assert.Equal(0.7f, duration.GetValue(player), 4);

        AddGlobalDataModifierAction addUnique = Room.Data<AddGlobalDataModifierAction>("AddPlus");
        addUnique.modifier = plus;
        // With unique set, the action does not add a second copy of plus, which is already on the
        // manager, so the value stays 0.7 rather than 1.1.
        addUnique.unique = true;
        addUnique.Action(player);
        Assert.Equal(0.7f, duration.GetValue(player), 4);

        // Clearing drops only the non-permanent plus, giving 0.2 + 0.1 = 0.3.
        manager.ClearCurrentModifiers();
        Assert.Equal(0.3f, duration.GetValue(player), 4);

        AddRemoveGlobalDataModifierStatuAction removeHalf = Room.Data<AddRemoveGlobalDataModifierStatuAction>("RemoveHalf");
        removeHalf.modifier = half;
        // removeInstead turns this status action into a removal, and it takes off even the
        // permanent half, leaving the bare 0.2.
        removeHalf.removeInstead = true;
        removeHalf.Action(player);
        Assert.Equal(0.2f, duration.GetValue(player), 4);
    }

    [Fact]
    public void TheSpecialRuleIsEnabledOnceAndClearedAtTheLevelsEnd()
    {
        Scene();
        SpecialRules rules = SpecialRules.singleton;
        rules.EnableNewRule(SpecialRules.RuleType.ReverseGravitySpecialRule, new SpecialRules.SpecialRuleParameters());
        SpecialRules.SpecialRule rule = rules.GetRuleObject(SpecialRules.RuleType.ReverseGravitySpecialRule);
        // A second enable of the same type keeps the first rule object rather than replacing it.
        rules.EnableNewRule(SpecialRules.RuleType.ReverseGravitySpecialRule, new SpecialRules.SpecialRuleParameters());
        Assert.Same(rule, rules.GetRuleObject(SpecialRules.RuleType.ReverseGravitySpecialRule));

        // The end-of-level-load event must both turn the rule off and drop its object.
        EventManager.SendMessage(EventType.OnLoadLevelEnd);

        Assert.False(rules.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule));
        Assert.Null(rules.GetRuleObject(SpecialRules.RuleType.ReverseGravitySpecialRule));
    }

    [Fact]
    public void TheFlagSkillEndsWithItsDurationAndWaitsForItsCooldown()
    {
        Scene();
        // The cooldown of 0.5 comes on top of the 0.2 duration. The 0.3 second hold outlasts the
        // duration, and the next 0.1 second hold falls inside the cooldown, so the flag never
        // comes on. After 0.5 seconds more, a 0.1 second hold shows the flag again.
        flagSkill.allData.DefaultData.cooldown.defaultValue = 0.5f;

        Assert.False(HoldSkill(0.3f));
        ReleaseSkill();
        Assert.False(HoldSkill(0.1f));
        ReleaseSkill();

        EngineLoop.Run(0.5f);
        Assert.True(HoldSkill(0.1f));
    }

    [Fact]
    public void ChangingToTheHookSkillTakesTheFlagSkillsFlagsOff()
    {
        Scene();
        Assert.True(HoldSkill(0.1f));

        // The switch to the hook happens in this call with no frame run, and it takes the shield
        // flag off before the shield's 0.2 seconds are over.
        player.AddFlags(Room.Flags(hookFlag));

        Assert.Same(hook, skills.allData.CurrentData);
        Assert.False(player.ContainsFlag(shield));
    }

    [Fact]
    public void LeavingTheHookStateForAnotherLetsTheHookGoAndGivesGravityBack()
    {
        Scene();
        GenericGravityHandler gravity = player.GetSpecificBehaviorOrNull<GenericGravityHandler>();
        hook.Use();
        EngineLoop.Run(0.7f);
        Assert.True(states.IsStateActive(StateNames.Hook));
        // While the hook holds the player in the Hook state, the gravity factor is 0.
        Assert.Equal(0f, gravity.GetGravityFactor());

        // A transition to Stun from outside is expected to let the hook go, hide its head and set
        // the gravity factor back to 1 within this same call.
        states.TransitionTo(StateNames.Stun);

        Assert.False(hook.IsHookAttached());
        Assert.False(hook.hookObject.activeSelf);
        Assert.True(states.IsStateActive(StateNames.Stun));
        Assert.Equal(1f, gravity.GetGravityFactor());
    }

    #endregion
}
