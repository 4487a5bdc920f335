using System.Collections.Generic;
using DefaultNamespace.General;
using Magic.Gameplay.GameRun;
using Magic.Gameplay.GameRunEvents;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
using UnityEngine;
using Xunit;

// Attacks chosen by set and flag, their sub-behaviors on their timings, and counter-attacks
public class AttackTests : EngineTest
{
    // The scene's managers with a run manager, and the run started as the menus do
    static void StartedRun()
    {
        GameObject storyText = new GameObject("StoryText");
        storyText.SetActive(false);
        DialogTextUI text = storyText.AddComponent<DialogTextUI>();
        text.dialogCanvasGroup = storyText.AddComponent<CanvasGroup>();
        text.nextDialogIndicatorRef = storyText.AddComponent<Animator>();
        Room.Camera();
        GameObject managers = Room.Managers();
        managers.SetActive(false);
        managers.AddComponent<ResourceLoader>();
        managers.AddComponent<LevelManager>();
        managers.AddComponent<DialogManagerUI>().storyTextPrefab = Room.Prefab(storyText);
        MagicGameRunManager run = managers.AddComponent<MagicGameRunManager>();
        run.endOfRunData = Room.Data<GameRunManagerData>("RunData");
        managers.SetActive(true);
        AttackSetTypeList types = Room.Data<AttackSetTypeList>("AttackSetTypeList");
        types.allCategories = new[] { "Normal", "Heavy" };
        Resources.Register("AttackSetTypeList", types);
        run.StartRun();
    }

    static Attack MakeAttack(string name, float duration, params AttackSubBehaviorData[] subBehaviors)
    {
        Attack attack = Room.Data<Attack>(name);
        attack.allData.DefaultData = new Attack.AttackData { playAttackAnimation = false, allPossibleSubBehaviorData = subBehaviors, singleActionsToAdd = new List<GameAction>() };
        attack.allData.DefaultData.overrideDurationHandle.defaultValue = duration;
        attack.allData.DefaultData.damageHandle.defaultValue = 5;
        return attack;
    }

    static AttackSetGroup MakeGroup(string name, params Attack[] normalAttacks)
    {
        AttackSetGroup group = Room.Data<AttackSetGroup>(name);
        group.allAttackSetsData[AttackSetTypeList.GetType("Normal")] = new AttackSet { allAttacks = normalAttacks };
        return group;
    }

    // An enemy prefab: its fight component, the attack behaviors, and a sword hitbox that starts off
    static ClassicFightComponent Fighter(AttackSetGroup defaultGroup, params ASG_Group.ASG_GroupCouple[] byFlag)
    {
        MagicCustomController enemy = Room.Controller("Enemy", "Enemy", typeof(ClassicFightComponent), typeof(ActivateFightColliderBehaviour),
            typeof(ChangeCancelAttackStateBehaviour));
        GameObject sword = new GameObject("Sword");
        sword.transform.SetParent(enemy.transform);
        sword.AddComponent<BoxCollider2D>().isTrigger = true;
        FightColliderData swordData = Room.Data<FightColliderData>("SwordData");
        swordData.colliderType = FightColliderIgnoreManager.ColType.Enemy;
        sword.AddComponent<FightCollider>().allData.DefaultData = swordData;
        sword.SetActive(false);
        enemy.GetAllMagicBehaviours();
        ClassicFightComponent fight = enemy.GetComponentInChildren<ClassicFightComponent>(true);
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
    static ClassicFightComponent CounteringEnemy(CounterAttackCondition launchCondition, Flag counterFlag, Flag decisionFlag)
    {
        ClassicFightComponent fight = Fighter(MakeGroup("Claws", MakeAttack("Claw", 1f)),
            new ASG_Group.ASG_GroupCouple { flag = counterFlag, data = MakeGroup("Counter", MakeAttack("Riposte", 1f)) },
            new ASG_Group.ASG_GroupCouple { flag = decisionFlag, data = MakeGroup("Bite", MakeAttack("Bite", 1f)) });
        GameObject root = fight.controller.gameObject;
        GenericHealthManagerData health = Room.Data<GenericHealthManagerData>("EnemyHealth");
        health.maxLifeHandle.defaultValue = 100;
        DamageReceiver receiver = root.AddComponent<DamageReceiver>();
        receiver.healthManager = root.AddComponent<ClassicHealthManager>();
        receiver.healthManager.allData.DefaultData = health;
        receiver.receiveDamageCol = root.AddComponent<BoxCollider2D>();
        receiver.allToDoOnReceiveDamage.DefaultData = Room.Data<OnReceiveDamageActionGroup>("OnReceiveDamage");
        receiver.allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[0];
        CounterAttackBehaviorData counter = Room.Data<CounterAttackBehaviorData>("Counter");
        counter.counterAttackFlag = counterFlag;
        counter.launchAttackConditions.Add(launchCondition);
        AttackDecisionList decisions = Room.Data<AttackDecisionList>("Decisions");
        decisions.possibleDecisions.Add(new SimpleAttackDecision { asgToLaunch = decisionFlag });
        GenericCombatBehaviorHandler handler = root.AddComponent<GenericCombatBehaviorHandler>();
        handler.allDecisions.DefaultData = decisions;
        // The references the prefab's inspector holds
        CounterAttackBehavior counterAttack = root.AddComponent<CounterAttackBehavior>();
        counterAttack.allData.DefaultData = counter;
        (counterAttack.damageReceiver, counterAttack.fightComponent, counterAttack.combatHandler) = (receiver, fight, handler);
        // Linked twice, as in the editor: the handler's link adds its decision linker, which links itself in turn
        fight.controller.GetAllMagicBehaviours();
        fight.controller.GetAllMagicBehaviours();
        root.SetActive(true);
        return fight;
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

    static void Hit(FightCollider sword, ClassicFightComponent enemy, float damage)
    {
        enemy.controller.GetComponentInChildren<DamageReceiver>().OnTouch(sword, damage, default, null, sword.allData.CurrentData);
    }

    [Fact]
    public void AnEnabledCounterAttackHoldsTheDecisionsThenAnswersTheSecondHit()
    {
        StartedRun();
        Flag counterFlag = Room.Flag("FLAG_COUNTER"), biteFlag = Room.Flag("FLAG_BITE");
        ClassicFightComponent enemy = CounteringEnemy(new HitTimesCounterAttackCondition { nbTimesThreshold = 2 }, counterFlag, biteFlag);
        GenericCombatBehaviorHandler decisions = enemy.controller.GetComponentInChildren<GenericCombatBehaviorHandler>();
        decisions.InitCombatBehaviour();
        EnableCounterAttackAction enable = new EnableCounterAttackAction { activableType = typeof(CounterAttackBehavior).FullName };

        FightCollider sword = PlayerSword();
        enable.Action(enemy);
        decisions.CheckPossibleDecision(null);
        Hit(sword, enemy, 3);
        Assert.False(enemy.IsInAtk);
        Hit(sword, enemy, 3);
        Assert.Equal("Riposte", enemy.CurrentAtk.name);
        Assert.False(enemy.controller.GetComponentInChildren<CounterAttackBehavior>().IsActive);

        EngineLoop.Run(5.1f);
        decisions.CheckPossibleDecision(null);
        Assert.Equal("Bite", enemy.CurrentAtk.name);
    }
}
