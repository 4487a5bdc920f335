/*
 * Runs enemy fight components through whole attacks in a started run. The static helpers build
 * attack data, gather attacks into groups under the "Normal" set type, and wire an enemy with a
 * fight component and a sword hitbox that starts inactive. For counter tests they add a damage
 * receiver, a decision handler and a counter-attack behavior. Each test calls the fight component
 * or hands hits from the player's sword to the enemy's receiver, advances time with EngineLoop,
 * and checks the current attack, the sword's activeSelf, cancel permission or counter-attack
 * state. Every test calls StartedRun first, so MakeGroup's "Normal" lookup finds a registered
 * type.
 */
using System.Collections.Generic;
using DefaultNamespace.General;
using Magic.Gameplay.GameRunEvents;
using UnityEngine;
using Xunit;

// Attacks chosen by set and flag, their sub-behaviors on their timings, and counter-attacks
public class AttackTests : EngineTest
{
    // The scene's managers with a run manager, and the run started as the menus do
    static void StartedRun()
    {
        MagicGameRunManager run = Room.RunManagers(typeof(LevelManager));
        AttackSetTypeList types = Room.Data<AttackSetTypeList>("AttackSetTypeList");
        // Narrows the set types to the single category "Normal" and registers the list under the
        // name it was loaded with, before the run starts.
        types.allCategories = new[] { "Normal" };
        Resources.Register("AttackSetTypeList", types);
        run.StartRun();
    }

    /// <summary>
    /// Attack data with no animation, the given sub-behaviors as its only possible ones, no single
    /// actions, a duration of duration seconds set through its override handle and 5 damage; called
    /// with no sub-behaviors, the params array is empty, not null.
    /// </summary>
    static Attack MakeAttack(string name, float duration, params AttackSubBehaviorData[] subBehaviors)
    {
        Attack attack = Room.Data<Attack>(name);
        attack.allData.DefaultData = new Attack.AttackData { playAttackAnimation = false, allPossibleSubBehaviorData = subBehaviors, singleActionsToAdd = new List<GameAction>() };
        attack.allData.DefaultData.overrideDurationHandle.defaultValue = duration;
        attack.allData.DefaultData.damageHandle.defaultValue = 5;
        return attack;
    }

    /// <summary>
    /// Stores the attacks, in the order given, as the group's set for the "Normal" type; the combo
    /// tests expect successive choices to follow this order.
    /// </summary>
    static AttackSetGroup MakeGroup(string name, params Attack[] normalAttacks)
    {
        AttackSetGroup group = Room.Data<AttackSetGroup>(name);
        group.allAttackSetsData[AttackSetTypeList.GetType("Normal")] = new AttackSet { allAttacks = normalAttacks };
        return group;
    }

    // An enemy prefab: its fight component, the attack behaviors, and a sword hitbox that starts off
    static ClassicFightComponent Fighter(AttackSetGroup defaultGroup, params ASG_Group.ASG_GroupCouple[] byFlag)
    {
        // Beside the fight component, the controller carries the behaviors that the hitbox and
        // cancel sub-behavior data in these tests act through.
        MagicCustomController enemy = Room.Controller("Enemy", "Enemy", typeof(ClassicFightComponent), typeof(ActivateFightColliderBehaviour),
            typeof(ChangeCancelAttackStateBehaviour));
        GameObject sword = new GameObject("Sword");
        sword.transform.SetParent(enemy.transform);
        sword.AddComponent<BoxCollider2D>().isTrigger = true;
        FightColliderData swordData = Room.Data<FightColliderData>("SwordData");
        swordData.colliderType = FightColliderIgnoreManager.ColType.Enemy;
        sword.AddComponent<FightCollider>().allData.DefaultData = swordData;
        // Inactive from the start, so the tests can read the sword's activeSelf as the hitbox
        // being on; lookups under the controller pass true to include inactive objects.
        sword.SetActive(false);
        enemy.GetAllMagicBehaviours();
        ClassicFightComponent fight = enemy.GetComponentInChildren<ClassicFightComponent>(true);
        // The default group is used while no flag in byFlag is on; the flag test shows a group
        // paired with a flag the controller holds taking over.
        fight.allAttackSetGroups = Room.Data<ASG_Group>("EnemyAttacks");
        fight.allAttackSetGroups.allData.DefaultData = defaultGroup;
        fight.allAttackSetGroups.allData.flagToDataCouples = byFlag;
        return fight;
    }

    [Fact]
    public void AnAttackChosenBySetTurnsItsHitboxOnFromItsBeginTimeUntilItEnds()
    {
        StartedRun();
        ActivateFightColliderData hitbox = Room.Data<ActivateFightColliderData>("SwordOn");
        hitbox.hasSpecificTiming = true;
        hitbox.beginTime = 0.2f;
        Attack slash = MakeAttack("Slash", 1f, hitbox);
        ClassicFightComponent fight = Fighter(MakeGroup("Sword", slash));
        GameObject sword = fight.controller.GetComponentInChildren<FightCollider>(true).gameObject;
        fight.controller.gameObject.SetActive(true);

        fight.ChooseAndPerformAttack(false);
        // At 0.1 s Slash is current but before its 0.2 s begin time, so the sword is off; at 0.9 s
        // it is on; at 1.2 s the 1 s attack is over and its hitbox is off with it.
        EngineLoop.Run(0.1f);
        Assert.Same(slash, fight.CurrentAtk);
        Assert.False(sword.activeSelf);
        EngineLoop.Run(0.8f);
        Assert.True(sword.activeSelf);
        EngineLoop.Run(0.3f);
        Assert.False(fight.IsInAtk);
        Assert.False(sword.activeSelf);
    }

    // An enemy whose decisions and counter-attack both perform attacks through its fight component
    static ClassicFightComponent CounteringEnemy(Flag counterFlag, Flag decisionFlag, CounterAttackBehaviorData counter, params CounterAttackBehavior.CounterAttackDataCouple[] byFlag)
    {
        // Three groups: Claws by default, Counter under counterFlag holding the Riposte that the
        // counter-attack launches, and Bite under decisionFlag, which the single decision
        // launches; each attack lasts 1 s.
        ClassicFightComponent fight = Fighter(MakeGroup("Claws", MakeAttack("Claw", 1f)),
            new ASG_Group.ASG_GroupCouple { flag = counterFlag, data = MakeGroup("Counter", MakeAttack("Riposte", 1f)) },
            new ASG_Group.ASG_GroupCouple { flag = decisionFlag, data = MakeGroup("Bite", MakeAttack("Bite", 1f)) });
        GameObject root = fight.controller.gameObject;
        GenericHealthManagerData health = Room.Data<GenericHealthManagerData>("EnemyHealth");
        // 100 max life, far above the 12 damage dealt at most in any test here.
        health.maxLifeHandle.defaultValue = 100;
        DamageReceiver receiver = root.AddComponent<DamageReceiver>();
        receiver.healthManager = root.AddComponent<ClassicHealthManager>();
        receiver.healthManager.allData.DefaultData = health;
        receiver.receiveDamageCol = root.AddComponent<BoxCollider2D>();
        receiver.allToDoOnReceiveDamage.DefaultData = Room.Data<OnReceiveDamageActionGroup>("OnReceiveDamage");
        receiver.allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[0];
        AttackDecisionList decisions = Room.Data<AttackDecisionList>("Decisions");
        decisions.possibleDecisions.Add(new SimpleAttackDecision { asgToLaunch = decisionFlag });
        GenericCombatBehaviorHandler handler = root.AddComponent<GenericCombatBehaviorHandler>();
        handler.allDecisions.DefaultData = decisions;
        // The references the prefab's inspector holds
        CounterAttackBehavior counterAttack = root.AddComponent<CounterAttackBehavior>();
        counterAttack.allData.DefaultData = counter;
        counterAttack.allData.flagToDataCouples = byFlag;
        (counterAttack.damageReceiver, counterAttack.fightComponent, counterAttack.combatHandler) = (receiver, fight, handler);
        // Linked twice, as in the editor: the handler's link adds its decision linker, which links itself in turn
        fight.controller.GetAllMagicBehaviours();
        fight.controller.GetAllMagicBehaviours();
        root.SetActive(true);
        return fight;
    }

    /// <summary>
    /// Counter-attack data pointing at counterFlag's group, with the given launch conditions
    /// appended; the slow counter in the last test is given none.
    /// </summary>
    static CounterAttackBehaviorData Counter(string name, Flag counterFlag, params CounterAttackCondition[] launchConditions)
    {
        CounterAttackBehaviorData counter = Room.Data<CounterAttackBehaviorData>(name);
        counter.counterAttackFlag = counterFlag;
        counter.launchAttackConditions.AddRange(launchConditions);
        return counter;
    }

    // The player's sword, whose hits its FightCollider hands on to the receiver it touches
    static FightCollider PlayerSword()
    {
        MagicCustomController player = Room.Controller("Player", "Player");
        GameObject sword = new GameObject("PlayerSword");
        sword.transform.SetParent(player.transform);
        FightColliderData data = Room.Data<FightColliderData>("PlayerSwordData");
        data.colliderType = FightColliderIgnoreManager.ColType.Player;
        sword.AddComponent<FightCollider>().allData.DefaultData = data;
        player.GetAllMagicBehaviours();
        player.gameObject.SetActive(true);
        return sword.GetComponent<FightCollider>();
    }

    /// <summary>
    /// Skips physics: the enemy's receiver gets the touch straight from the player's sword with the
    /// damage and the sword's current data, the other two arguments left at default and null.
    /// </summary>
    static void Hit(FightCollider sword, ClassicFightComponent enemy, float damage)
    {
        enemy.controller.GetComponentInChildren<DamageReceiver>().OnTouch(sword, damage, default, null, sword.allData.CurrentData);
    }

    [Fact]
    public void AnEnabledCounterAttackHoldsTheDecisionsThenAnswersTheSecondHit()
    {
        StartedRun();
        Flag counterFlag = Room.Flag("FLAG_COUNTER"), biteFlag = Room.Flag("FLAG_BITE");
        ClassicFightComponent enemy = CounteringEnemy(counterFlag, biteFlag, Counter("Counter", counterFlag, new HitTimesCounterAttackCondition { nbTimesThreshold = 2 }));
        GenericCombatBehaviorHandler decisions = enemy.controller.GetComponentInChildren<GenericCombatBehaviorHandler>();
        decisions.InitCombatBehaviour();
        // The action finds the behavior to enable by the full name of its type.
        EnableCounterAttackAction enable = new EnableCounterAttackAction { activableType = typeof(CounterAttackBehavior).FullName };

        FightCollider sword = PlayerSword();
        enable.Action(enemy);
        // With the counter enabled, this check is expected to start nothing: after the first hit,
        // below the threshold of 2, the enemy is still in no attack.
        decisions.CheckPossibleDecision(null);
        Hit(sword, enemy, 3);
        Assert.False(enemy.IsInAtk);
        // The second hit reaches the threshold of 2: Riposte, from the counter flag's group,
        // starts and the behavior turns itself off.
        Hit(sword, enemy, 3);
        Assert.Equal("Riposte", enemy.CurrentAtk.name);
        Assert.False(enemy.controller.GetComponentInChildren<CounterAttackBehavior>().IsActive);

        // 5.1 s is far past the 1 s Riposte; the decision check then launches Bite from its flag's
        // group.
        EngineLoop.Run(5.1f);
        decisions.CheckPossibleDecision(null);
        Assert.Equal("Bite", enemy.CurrentAtk.name);
    }

    [Fact]
    public void CancelIsRefusedOnlyInsideItsWindowAndAHitboxStopsAtItsEndTime()
    {
        StartedRun();
        ChangeCancelAttackStateData cancel = Room.Data<ChangeCancelAttackStateData>("NoCancelMidSwing");
        // One config, for Hard cancels only: refused between 0.2 s and 0.5 s into the attack. Low
        // is checked below to show other types stay allowed.
        cancel.CancelAttackConfig = new[] { new ChangeCancelAttackStateData.ChangeCancelConfigData { cancelType = ClassicFightComponent.CancelType.Hard } };
        cancel.CancelAttackConfig[0].canCancelBefore.defaultValue = 0.2f;
        cancel.CancelAttackConfig[0].canCancelAfter.defaultValue = 0.5f;
        ActivateFightColliderData hitbox = Room.Data<ActivateFightColliderData>("SwordOnEarly");
        (hitbox.hasSpecificTiming, hitbox.endTime) = (true, 0.3f);
        ClassicFightComponent fight = Fighter(MakeGroup("Sword", MakeAttack("Slash", 1f, cancel, hitbox)));
        GameObject sword = fight.controller.GetComponentInChildren<FightCollider>(true).gameObject;
        fight.controller.GetComponentInChildren<ChangeCancelAttackStateBehaviour>(true).fightComp = fight;
        fight.controller.gameObject.SetActive(true);

        fight.ChooseAndPerformAttack(false);
        // No begin time is set on the hitbox. At 0.1 s Hard is allowed and the sword on; at 0.35 s
        // Hard is refused, Low allowed and the sword off past its 0.3 s end; at 0.6 s Hard is
        // allowed again.
        EngineLoop.Run(0.1f);
        Assert.True(fight.CanCancelAttack(ClassicFightComponent.CancelType.Hard));
        Assert.True(sword.activeSelf);
        EngineLoop.Run(0.25f);
        Assert.False(fight.CanCancelAttack(ClassicFightComponent.CancelType.Hard));
        Assert.True(fight.CanCancelAttack(ClassicFightComponent.CancelType.Low));
        Assert.False(sword.activeSelf);
        EngineLoop.Run(0.25f);
        Assert.True(fight.CanCancelAttack(ClassicFightComponent.CancelType.Hard));
    }

    [Fact]
    public void AComboAttackStartedDuringTheLastOneEndsItAndItsHitbox()
    {
        StartedRun();
        // No specific timing, so the sword is expected on for the whole of Slash, as the 0.1 s
        // check shows.
        ActivateFightColliderData hitbox = Room.Data<ActivateFightColliderData>("SwordOn");
        ClassicFightComponent fight = Fighter(MakeGroup("Sword", MakeAttack("Slash", 1f, hitbox), MakeAttack("Kick", 1f)));
        GameObject sword = fight.controller.GetComponentInChildren<FightCollider>(true).gameObject;
        fight.controller.gameObject.SetActive(true);

        fight.ChooseAndPerformAttack(false);
        EngineLoop.Run(0.1f);
        Assert.True(sword.activeSelf);

        // Chosen while Slash has 0.9 s left: Kick, the next in the group, takes over and Slash's
        // hitbox goes off.
        fight.ChooseAndPerformAttack(false);
        EngineLoop.Run(0.1f);
        Assert.Equal("Kick", fight.CurrentAtk.name);
        Assert.False(sword.activeSelf);
    }

    [Fact]
    public void TheControllersFlagsChooseTheGroupAndTheComboSkipsAttacksWhoseFlagIsOff()
    {
        StartedRun();
        Flag fire = Room.Flag("FLAG_FIRE_SWORD"), rage = Room.Flag("FLAG_RAGE");
        // Frenzy can only be chosen while a flag in its list, here rage, is on.
        Attack frenzy = MakeAttack("Frenzy", 0.2f);
        (frenzy.onlyChoosableWhenFlagIsOn, frenzy.choosableWhenOneThisFlagIsActive) = (true, Room.Flags(rage));
        ClassicFightComponent fight = Fighter(MakeGroup("Sword", MakeAttack("Slash", 0.2f)),
            new ASG_Group.ASG_GroupCouple { flag = fire, data = MakeGroup("FireSword", MakeAttack("Burn", 0.2f), frenzy, MakeAttack("Blaze", 0.2f)) });
        fight.controller.gameObject.SetActive(true);

        // No time passes between choices, so each is made while the previous 0.2 s attack is still
        // running.
        fight.ChooseAndPerformAttack(false);
        Assert.Equal("Slash", fight.CurrentAtk.name);
        // With fire on, the fire group replaces the default; Frenzy is skipped while rage is off,
        // so Burn is followed by Blaze.
        fight.controller.AddFlag(fire);
        fight.ChooseAndPerformAttack(false);
        Assert.Equal("Burn", fight.CurrentAtk.name);
        fight.ChooseAndPerformAttack(false);
        Assert.Equal("Blaze", fight.CurrentAtk.name);
        fight.controller.AddFlag(rage);
        // With rage on, Frenzy is the second choice after Blaze; the first is not checked.
        fight.ChooseAndPerformAttack(false);
        fight.ChooseAndPerformAttack(false);
        Assert.Equal("Frenzy", fight.CurrentAtk.name);
    }

    [Fact]
    public void ADamageConditionCountsOnlyValidHitsTowardsItsTotal()
    {
        StartedRun();
        Flag counterFlag = Room.Flag("FLAG_COUNTER");
        CounterAttackBehaviorData counter = Counter("Counter", counterFlag, new DamageCounterAttackCondition { behavior = DamageCounterAttackCondition.EBehavior.TOTAL, damageThreshold = 10 });
        // Hits must pass this condition, a threshold of 2 with the default behavior, to count at
        // all.
        counter.isValidReceivedAttackConditions.Add(new DamageCounterAttackCondition { damageThreshold = 2 });
        ClassicFightComponent enemy = CounteringEnemy(counterFlag, Room.Flag("FLAG_BITE"), counter);
        FightCollider sword = PlayerSword();
        new EnableCounterAttackAction { activableType = typeof(CounterAttackBehavior).FullName }.Action(enemy);

        // The 1 damage hit fails the validity threshold of 2 and is left out: 5 + 4 = 9, short of
        // the total of 10.
        foreach (float damage in new[] { 1f, 5f, 4f })
        {
            Hit(sword, enemy, damage);
        }
        Assert.False(enemy.IsInAtk);
        Assert.Equal(9, enemy.controller.GetComponentInChildren<CounterAttackBehavior>().TotalReceivedDamages);
        // 2 is valid and brings the total to 11, past 10, so Riposte starts.
        Hit(sword, enemy, 2);
        Assert.Equal("Riposte", enemy.CurrentAtk.name);
    }

    [Fact]
    public void TheEnableActionChoosesTheCounterByItsFlagsAndTheCounterEndsAfterItsTime()
    {
        StartedRun();
        Flag counterFlag = Room.Flag("FLAG_COUNTER"), quick = Room.Flag("FLAG_QUICK_COUNTER");
        CounterAttackBehaviorData quickCounter = Counter("QuickCounter", counterFlag, new HitTimesCounterAttackCondition { nbTimesThreshold = 1 });
        quickCounter.endTime = 1f;
        ClassicFightComponent enemy = CounteringEnemy(counterFlag, Room.Flag("FLAG_BITE"), Counter("SlowCounter", counterFlag),
            new CounterAttackBehavior.CounterAttackDataCouple { flag = quick, data = quickCounter });
        CounterAttackBehavior counterAttack = enemy.controller.GetComponentInChildren<CounterAttackBehavior>();
        FightCollider sword = PlayerSword();
        // The action carries the quick flag; the controller never gets it, yet the Same assert
        // shows the action's flags chose the quick counter's data.
        EnableCounterAttackAction enable = new EnableCounterAttackAction { activableType = typeof(CounterAttackBehavior).FullName, counterAttackDataFlag = Room.Flags(quick) };

        EngineLoop.Run(0.5f);
        enable.Action(enemy);
        Assert.Same(quickCounter, counterAttack.allData.CurrentData);
        // 1.1 s after enabling is past the quick counter's 1 s end time: the behavior is off, and
        // a single hit, enough for its threshold of 1, starts no attack.
        EngineLoop.Run(1.1f);
        Assert.False(counterAttack.IsActive);
        Hit(sword, enemy, 3);
        Assert.False(enemy.IsInAtk);
    }
}
