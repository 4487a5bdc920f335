/*
 * Checks status effects on an enemy inside a started run: damage over time, start and end
 * feedbacks, stacking and refreshing, resistances and immunities, dispels, upgrade conditions and
 * stuns. The constructor registers the damage text prefab and the status feedback list under the
 * keys they are loaded by. Enemy assembles the enemy's behaviours by hand, and Poison builds an
 * over-time status whose start and end feedbacks add and remove a flag named after it. Tests
 * register statuses, advance the engine loop by set times, and read back life, active effects,
 * flags and state machine states.
 */
using System.Collections.Generic;
using System.Reflection;
using Magic.Gameplay.GameRunEvents;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.StateMachine;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// Statuses, resistances and stuns on an enemy, in a scene whose run has started
public class StatusTests : EngineTest
{
    /// <summary>
    /// Kept so a test can stop the run and check that statuses stand still.
    /// </summary>
    readonly MagicGameRunManager run;

    public StatusTests()
    {
        run = Room.StartedRun(typeof(GlobalStatusManager));

        // The damage text and the status feedbacks, as the project ships them
        GameObject damageText = new GameObject("DamageText");
        damageText.SetActive(false);
        FeedbackTextBehaviour feedbackText = damageText.AddComponent<FeedbackTextBehaviour>();
        feedbackText.text = damageText.AddComponent<TextMeshPro>();
        feedbackText.animator = damageText.AddComponent<Animator>();
        damageText.AddComponent<PooledObject>();
        // Registered under the key that the feedback list's default damage asset names, so damage
        // text can be loaded through Addressables.
        Addressables.Register("damage-text", Room.Prefab(damageText));
        StatusFeedbackDataList feedbacks = Room.Data<StatusFeedbackDataList>("StatusFeedbackDataList");
        feedbacks.defaultDamageAsset = new MagicAsset("damage-text");
        feedbacks.allFeedbacks.Add(new StatusFeedbackDataList.StatuFeedbackSettings { name = "Poison", useVFX = true });
        // Registered by name in Resources so the list can be loaded by that name.
        Resources.Register("StatusFeedbackDataList", feedbacks);
    }

    // An enemy as its prefab holds it: health, statuses with their resistances and feedbacks, a stun handler over its state machine
    MagicCustomController Enemy(params StatusResistData[] resistances)
    {
        GameObject root = new GameObject("Enemy");
        root.SetActive(false);
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        controller.controllerType = "Enemy";
        // The receiver comes with a health manager of 20 life and its death manager, which the
        // status and stun behaviours below share.
        DamageReceiver receiver = Room.Damageable(root, "Enemy", 20f);
        ClassicHealthManager health = receiver.healthManager;
        DeathManager death = health.deathManager;
        StatusBehavior statuses = root.AddComponent<StatusBehavior>();
        statuses.deathManager = death;
        root.AddComponent<StatusFeedbackHandler>().statusManager = statuses;
        StatusResistBehaviour resist = statuses.statusResist = root.AddComponent<StatusResistBehaviour>();
        resist.resistances = resistances;
        ControllerAnimation animation = root.AddComponent<ControllerAnimation>();
        animation.Animator = root.AddComponent<Animator>();
        StateMachine machine = root.AddComponent<StateMachine>();
        machine.allStates[0].tags = new List<string> { StateNames.Base };
        // State 0 is the root, with children 1, 2 and 3 for NormalBehavior, Stun and Freeze; the
        // ForEach gives the root parent -1 and every other state parent 0.
        machine.allStates[0].childstatesID = new List<int> { 1, 2, 3 };
        machine.allStates.Add(new EmptyState { tags = new List<string> { StateNames.NormalBehavior } });
        machine.allStates.Add(new StunState { tags = new List<string> { StateNames.Stun } });
        machine.allStates.Add(new FreezeState { tags = new List<string> { StateNames.Freeze } });
        machine.allStates.ForEach(s => { s.stateMachine = machine; s.parentStateID = s == machine.allStates[0] ? -1 : 0; });
        machine.initialStateTag = StateNames.NormalBehavior;
        StunHandler stun = root.AddComponent<StunHandler>();
        // When a stun ends, the handler returns the machine to NormalBehavior.
        stun.exitStateName = StateNames.NormalBehavior;
        stun.Statemachine = machine;
        stun.anim = animation;
        stun.reciver = receiver;
        stun.healthManager = health;
        stun.death = death;
        // This is called once every behaviour has been added and before the root is switched on;
        // the step after activation lets the machine enter NormalBehavior.
        controller.GetAllMagicBehaviours();
        root.SetActive(true);
        EngineLoop.Step();
        return controller;
    }

    // A poison: an over time status whose tick hurts, its start and end feedbacks, as its asset holds them
    Statu_GameActionOverTimeBehaviorData Poison(string guid, float duration, float tickRate, float damage)
    {
        Statu_GameActionOverTimeBehaviorData poison = Room.Data<Statu_GameActionOverTimeBehaviorData>(guid);
        // The guid field is private to GenericStatusData, so reflection writes it, and each status
        // carries its own name as its guid.
        typeof(GenericStatusData).GetField("guid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(poison, guid);
        poison.durationHandle.defaultValue = duration;
        poison.tickRateHandle.defaultValue = tickRate;
        Status_ModifyHealth_Action hurt = Room.Data<Status_ModifyHealth_Action>(guid + "Hurt");
        // The tick changes health by minus the damage, so a damage of 2 takes 2 life per tick.
        hurt.healthValueHandle.defaultValue = -damage;
        poison.OnTick = new GameAction[] { hurt };
        // The start and end feedbacks add and remove a flag named FLAG_ plus the guid, which lets
        // a test see whether the status is on the enemy.
        poison.OnStatuStartFeedback = new GameAction[] { FlagAction("FLAG_" + guid, true) };
        poison.OnStatuEndFeedback = new GameAction[] { FlagAction("FLAG_" + guid, false) };
        poison.useStatuFeedback = true;
        return poison;
    }

    readonly Dictionary<string, Flag> flags = new Dictionary<string, Flag>();

    /// <summary>
    /// Caches one Flag per name so that flag actions and later ContainsFlag checks use the same
    /// object.
    /// </summary>
    Flag F(string name) => flags.TryGetValue(name, out Flag flag) ? flag : flags[name] = Room.Flag(name);

    AddFlagAction FlagAction(string name, bool add)
    {
        AddFlagAction action = Room.Data<AddFlagAction>(name + (add ? "Add" : "Remove"));
        action.flagsToAdd = Room.Flags(F(name));
        action.addFlags = add;
        return action;
    }

    static StatusResistData Resist(GenericStatusData status, bool immune)
    {
        StatusResistData resist = Room.Data<StatusResistData>("Resist" + status.name);
        resist.resistedStatus = status;
        resist.isImmune = immune;
        return resist;
    }

    static float Life(MagicCustomController enemy) => enemy.GetSpecificBehaviorOrNull<ClassicHealthManager>().CurrentLife;

    static StatusBehavior Statuses(MagicCustomController enemy) => enemy.GetSpecificBehaviorOrNull<StatusBehavior>();

    [Fact]
    public void APoisonStartsTicksDamageOverTimeAndEnds()
    {
        MagicCustomController enemy = Enemy();
        StatusBehavior statuses = Statuses(enemy);
        // This is a 1 s poison that ticks every 0.25 s for 2. After 0.55 s, two ticks leave 16
        // life. By 1.15 s only three ticks have landed, leaving 14, and the status has ended and
        // removed its flag and its feedback.
        statuses.RegisterEffect(Poison("Poison", 1f, 0.25f, 2f));

        Assert.True(enemy.ContainsFlag(F("FLAG_Poison")));
        Assert.Single(enemy.GetSpecificBehaviorOrNull<StatusFeedbackHandler>().CurrentFeedbackInfos);
        EngineLoop.Run(0.55f);
        Assert.Equal(16f, Life(enemy));
        EngineLoop.Run(0.6f);

        Assert.Equal(14f, Life(enemy));
        Assert.Empty(statuses.AllEffects);
        Assert.False(enemy.ContainsFlag(F("FLAG_Poison")));
        Assert.Empty(enemy.GetSpecificBehaviorOrNull<StatusFeedbackHandler>().CurrentFeedbackInfos);
    }

    [Fact]
    public void AStunHoldsTheEnemyInTheStunStateForItsDurationThenLeaves()
    {
        MagicCustomController enemy = Enemy();
        StunHandler stun = enemy.GetSpecificBehaviorOrNull<StunHandler>();
        SetStunAction setStun = Room.Data<SetStunAction>("SetStun");
        setStun.duration = 0.5f;

        // The stun is applied to the status behaviour and still reaches the StunHandler.
        setStun.Action(Statuses(enemy));
        Assert.True(stun.IsStun);
        // At 0.45 s the 0.5 s stun still holds the Stun state; by 0.55 s it has ended and the
        // machine is back in NormalBehavior.
        EngineLoop.Run(0.45f);
        Assert.True(enemy.GetSpecificBehaviorOrNull<StateMachine>().IsStateActive(StateNames.Stun));
        EngineLoop.Run(0.1f);

        Assert.False(stun.IsStun);
        Assert.True(enemy.GetSpecificBehaviorOrNull<StateMachine>().IsStateActive(StateNames.NormalBehavior));
    }

    [Fact]
    public void AnEnemyImmuneToAStatusRefusesItAndTakesTheOthers()
    {
        Statu_GameActionOverTimeBehaviorData poison = Poison("Poison", 1f, 0f, 0f), burn = Poison("Burn", 1f, 0f, 0f);
        // The enemy is immune to poison only, so the burn is the one effect left.
        MagicCustomController enemy = Enemy(Resist(poison, true));

        Statuses(enemy).RegisterEffect(poison);
        Statuses(enemy).RegisterEffect(burn);

        Assert.Equal(new[] { burn }, Statuses(enemy).AllEffects.ConvertAll(s => s.MyStatuData));
    }

    [Fact]
    public void ADispelRemovesTheStatusesItNamesOrAllDispelableOnes()
    {
        MagicCustomController enemy = Enemy();
        StatusBehavior statuses = Statuses(enemy);
        Statu_GameActionOverTimeBehaviorData poison = Poison("Poison", 5f, 0f, 0f), burn = Poison("Burn", 5f, 0f, 0f), curse = Poison("Curse", 5f, 0f, 0f);
        burn.isDispelable = true;
        statuses.RegisterEffect(poison);
        statuses.RegisterEffect(burn);
        statuses.RegisterEffect(curse);
        Status_DispelStatus_Action dispelPoison = Room.Data<Status_DispelStatus_Action>("DispelPoison");
        dispelPoison.statusToDispel.Add(poison);
        Status_DispelStatus_Action dispelAll = Room.Data<Status_DispelStatus_Action>("DispelAll");
        dispelAll.cancelAll = true;

        // Dispelling by name removes poison and, through its end feedback, its flag.
        dispelPoison.Action(statuses);
        Assert.False(enemy.ContainsFlag(F("FLAG_Poison")));
        // Given the controller instead of the status behaviour, dispel-all removes only burn, the
        // one marked dispelable, so curse stays.
        dispelAll.Action(enemy);

        Assert.Equal(new[] { curse }, statuses.AllEffects.ConvertAll(s => s.MyStatuData));
        Assert.False(enemy.ContainsFlag(F("FLAG_Burn")));
    }

    [Fact]
    public void AConditionalActionFollowsTheUpgradesOfTheStatus()
    {
        MagicCustomController enemy = Enemy();
        StatusBehavior statuses = Statuses(enemy);
        Statu_GameActionOverTimeBehaviorData poison = Poison("Poison", 5f, 0f, 0f);
        poison.availablesUpgrades.Add(new GenericStatusData.UpgradeData { ID = 7 });
        poison.availablesUpgrades[0].toExecuteOnEnable.Add(FlagAction("FLAG_VIRULENT", true));
        poison.availablesUpgrades[0].toExecuteOnDisable.Add(FlagAction("FLAG_VIRULENT", false));
        statuses.RegisterEffect(poison);
        StatusUpgradeList virulent = new StatusUpgradeList { statusData = poison, upgradesIds = new List<int> { 7 } };
        StatusUpgradeConditionStatusData condition = Room.Data<StatusUpgradeConditionStatusData>("IsVirulent");
        condition.neededUpgrades = virulent;
        ConditionalStatusGameAction conditional = Room.Data<ConditionalStatusGameAction>("IfVirulent");
        conditional.conditions.Add(condition);
        conditional.actionsIfFullfilled.Add(FlagAction("FLAG_SPREAD", true));
        conditional.actionsIfNotFullfilled.Add(FlagAction("FLAG_SPREAD", false));

        // Enabling upgrade 7 runs its enable actions, which set FLAG_VIRULENT, so the
        // needed-upgrade condition holds and the fulfilled branch adds FLAG_SPREAD. Removing the
        // upgrade runs its disable actions, and the other branch clears FLAG_SPREAD.
        statuses.AddOrRemoveUpgrades(virulent, true);
        conditional.Action(statuses);
        Assert.True(enemy.ContainsFlag(F("FLAG_VIRULENT")));
        Assert.True(enemy.ContainsFlag(F("FLAG_SPREAD")));
        statuses.AddOrRemoveUpgrades(virulent, false);
        conditional.Action(statuses);

        Assert.False(enemy.ContainsFlag(F("FLAG_VIRULENT")));
        Assert.False(enemy.ContainsFlag(F("FLAG_SPREAD")));
    }

    [Fact]
    public void AConditionalActionIsRefusedWhileTheStatusHoldsAForbiddenUpgrade()
    {
        MagicCustomController enemy = Enemy();
        StatusBehavior statuses = Statuses(enemy);
        Statu_GameActionOverTimeBehaviorData poison = Poison("Poison", 5f, 0f, 0f);
        poison.availablesUpgrades.Add(new GenericStatusData.UpgradeData { ID = 7 });
        statuses.RegisterEffect(poison);
        StatusUpgradeList virulent = new StatusUpgradeList { statusData = poison, upgradesIds = new List<int> { 7 } };
        StatusUpgradeConditionStatusData condition = Room.Data<StatusUpgradeConditionStatusData>("IsNotVirulent");
        condition.forbiddenUpgrades = virulent;
        ConditionalStatusGameAction conditional = Room.Data<ConditionalStatusGameAction>("IfNotVirulent");
        conditional.conditions.Add(condition);
        conditional.actionsIfFullfilled.Add(FlagAction("FLAG_SPREAD", true));
        conditional.actionsIfNotFullfilled.Add(FlagAction("FLAG_SPREAD", false));

        // While the forbidden upgrade is on, the not-fulfilled branch keeps FLAG_SPREAD off; once
        // the upgrade is removed the condition holds and the flag is set.
        statuses.AddOrRemoveUpgrades(virulent, true);
        conditional.Action(statuses);
        Assert.False(enemy.ContainsFlag(F("FLAG_SPREAD")));
        statuses.AddOrRemoveUpgrades(virulent, false);
        conditional.Action(statuses);

        Assert.True(enemy.ContainsFlag(F("FLAG_SPREAD")));
    }

    // Stacking: stacks up to the max and hurt per stack; a refreshable status re-applied starts its time again
    [Fact]
    public void AStackingStatusStacksUpToItsMaxHurtsPerStackAndARefreshableOneLastsFromItsLastApply()
    {
        MagicCustomController enemy = Enemy(), other = Enemy();
        Statu_GameActionOverTimeBehaviorData venom = Poison("Venom", 1f, 0.25f, 1f), bleed = Poison("Bleed", 1f, 0f, 0f);
        venom.statuType = GenericStatusData.StatuType.Stackable;
        venom.maxStackForThisStatusHandle.defaultValue = 3;
        venom.OnStatuMaxStacks = new GameAction[] { FlagAction("FLAG_MAX", true) };
        bleed.statuType = GenericStatusData.StatuType.Stackable | GenericStatusData.StatuType.Refreshable;

        // The fourth apply goes past the max of 3, so the count stays at 3 and the max-stacks
        // actions add FLAG_MAX.
        for (int i = 0; i < 4; i++)
        {
            Statuses(enemy).RegisterEffect(venom);
        }
        Statuses(other).RegisterEffect(bleed);
        Assert.Equal(3, Statuses(enemy).AllEffects[0].NbStacks);
        Assert.True(enemy.ContainsFlag(F("FLAG_MAX")));
        EngineLoop.Run(0.3f);
        // One tick at 1 per stack with 3 stacks gives 20 - 3 = 17.
        Assert.Equal(17f, Life(enemy));
        EngineLoop.Run(0.3f);
        // Bleed re-applied at 0.6 s becomes 2 stacks and its 1 s starts again from there. It is
        // still present at 1.2 s, when the venom applied at 0 has ended, and gone by 1.7 s.
        Statuses(other).RegisterEffect(bleed);
        EngineLoop.Run(0.6f);

        Assert.Empty(Statuses(enemy).AllEffects);
        Assert.Equal(2, Statuses(other).AllEffects[0].NbStacks);
        EngineLoop.Run(0.5f);
        Assert.Empty(Statuses(other).AllEffects);
    }

    // Resistance: it fills per apply and falls back over time; once full the status gets through and a temporary immunity follows
    [Fact]
    public void AResistanceFallsBackOverTimeAndAFullOneLetsTheStatusThroughThenGivesATemporaryImmunity()
    {
        Statu_GameActionOverTimeBehaviorData poison = Poison("Poison", 5f, 0f, 0f);
        StatusResistData resistance = Resist(poison, false);
        resistance.percentageGivenPerApply = 50f;
        resistance.immuneDelayAfterApply = 0.5f;
        resistance.naturalDecreaseRate = 100f;
        MagicCustomController enemy = Enemy(resistance);
        StatusBehavior statuses = Statuses(enemy);

        // With 50 per apply, the first apply fills half the resistance, the 0.6 s wait lets it
        // fall back, and the second apply again leaves it short, so nothing is added. The third
        // apply fills it to 100 and the status gets through.
        statuses.RegisterEffect(poison);
        EngineLoop.Run(0.6f);
        statuses.RegisterEffect(poison);
        Assert.Empty(statuses.AllEffects);
        statuses.RegisterEffect(poison);
        Assert.Single(statuses.AllEffects);
        statuses.Unregister(statuses.AllEffects[0]);
        // Right after the resistance fills, the 0.5 s temporary immunity refuses the status. Once
        // 0.6 s have passed the immunity is over, yet the next apply only starts filling the
        // resistance again and is refused.
        statuses.RegisterEffect(poison);
        Assert.Empty(statuses.AllEffects);
        Assert.True(enemy.GetSpecificBehaviorOrNull<StatusResistBehaviour>().IsInTempImmunity(poison));
        EngineLoop.Run(0.6f);

        Assert.False(enemy.GetSpecificBehaviorOrNull<StatusResistBehaviour>().IsInTempImmunity(poison));
        statuses.RegisterEffect(poison);
        Assert.Empty(statuses.AllEffects);
    }

    // Ticks: at the tick rate, none without one, none while the run is not running; a status that cannot kill ends instead
    [Fact]
    public void TicksFollowTheTickRatePauseOutsideARunningRunAndNeverKillWhenTheStatusCannot()
    {
        MagicCustomController enemy = Enemy(), other = Enemy();
        Statu_GameActionOverTimeBehaviorData poison = Poison("Poison", 10f, 0.25f, 1f), mark = Poison("Mark", 10f, 0f, 5f), doom = Poison("Doom", 10f, 0.1f, 30f);
        // Doom's 30 per tick would take the enemy's whole 20 life; because it cannot be lethal, it
        // ends instead and life stays at 20.
        doom.cantBeLethal = true;
        Statuses(enemy).RegisterEffect(poison);
        Statuses(enemy).RegisterEffect(mark);
        Statuses(other).RegisterEffect(doom);

        // Poison ticks twice at 1 in 0.55 s, leaving 18; Mark has no tick rate and never ticks.
        EngineLoop.Run(0.55f);
        Assert.Equal(18f, Life(enemy));
        Assert.Equal(20f, Life(other));
        Assert.Empty(Statuses(other).AllEffects);
        // With the run stopped, a second of loop time changes nothing: life stays at 18, both
        // statuses remain and the first one's CountDown holds at the 0.55 s it had reached.
        run.StopRun();
        EngineLoop.Run(1f);

        Assert.Equal(18f, Life(enemy));
        Assert.Equal(2, Statuses(enemy).AllEffects.Count);
        Assert.Equal(0.55f, Statuses(enemy).AllEffects[0].CountDown, 2);
    }

    // Stun: stunned again, it keeps its timer and takes the new duration; a frozen enemy is not stunned until it thaws
    [Fact]
    public void AStunAgainKeepsItsTimerAndAFrozenEnemyIsNotStunned()
    {
        MagicCustomController enemy = Enemy();
        StunHandler stun = enemy.GetSpecificBehaviorOrNull<StunHandler>();
        StateMachine machine = enemy.GetSpecificBehaviorOrNull<StateMachine>();
        SetStunAction longStun = Room.Data<SetStunAction>("LongStun"), shortStun = Room.Data<SetStunAction>("ShortStun");
        longStun.duration = 1f;
        shortStun.duration = 0.4f;

        longStun.Action(stun);
        EngineLoop.Run(0.3f);
        // The short stun at 0.3 s keeps the running timer and takes 0.4 s as its duration, so by
        // 0.45 s the stun is already over.
        shortStun.Action(stun);
        EngineLoop.Run(0.15f);
        Assert.False(stun.IsStun);
        // In Freeze the stun is refused; back in NormalBehavior the freeze is over and the same
        // stun takes hold.
        machine.TransitionTo(StateNames.Freeze);
        longStun.Action(stun);
        Assert.True(stun.IsFreeze);
        Assert.False(stun.IsStun);
        machine.TransitionTo(StateNames.NormalBehavior);

        Assert.False(stun.IsFreeze);
        longStun.Action(stun);
        Assert.True(stun.IsStun);
    }
}
