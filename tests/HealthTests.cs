/*
 * Tests damage, death, healing and temporary health on controllers built from components in code.
 * Body assembles a controller's shared parts on an inactive object, and Enemy adds a contact
 * hitbox with fixed damage. Group and FlagAction build the action data that hits and deaths run.
 * Spawn activates a controller and returns one of its behaviors. The flags those actions add or
 * remove show which group ran, and the asserted life values trace each hit's arithmetic.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using ColType = FightColliderIgnoreManager.ColType;

// Damage, deaths and healing through the game's health behaviors, in a scene whose run has started
public class HealthTests : EngineTest
{
    /// <summary>
    /// Damage types are powers of two so they can be combined into a receiver's mask, as Fire | Ice
    /// = 6.
    /// </summary>
    const int Physical = 1, Fire = 2, Ice = 4;

    public HealthTests()
    {
        Room.StartedRun();
    }

    // A controller as the game's prefabs hold it: a body, health, a death manager, a damage receiver on the body's collider
    static MagicCustomController Body<TDeath>(string name, string type, float x, float life, ColType colType) where TDeath : DeathManager
    {
        GameObject root = new GameObject(name);
        // The root stays inactive while components are added, so Unity holds back their Awake and
        // OnEnable until Spawn activates it with links and data in place.
        root.SetActive(false);
        root.transform.position = new Vector3(x, 0f, 0f);
        MagicCustomController controller = root.AddComponent<MagicCustomController>();
        controller.controllerType = type;
        // Zero gravity keeps bodies where they are placed, so contact between player and enemy
        // depends only on the x positions given.
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        GenericHealthManagerData healthData = Room.Data<GenericHealthManagerData>(name + "Health");
        healthData.maxLifeHandle.defaultValue = life;
        ClassicHealthManager health = root.AddComponent<ClassicHealthManager>();
        health.allData.DefaultData = healthData;
        TDeath death = root.AddComponent<TDeath>();
        DamageReceiver receiver = root.AddComponent<DamageReceiver>();
        receiver.receiveDamageCol = root.AddComponent<BoxCollider2D>();
        receiver.allToDoOnReceiveDamage.DefaultData = Room.Data<OnReceiveDamageActionGroup>(name + "OnReceiveDamage");
        receiver.allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[0];
        // On-death and on-receive-damage point at the same group object, so replacing AllActions
        // on one replaces it for both.
        receiver.allToDoOnDeath.DefaultData = receiver.allToDoOnReceiveDamage.DefaultData;
        Set(receiver, "colliderType", colType);
        // Health, death manager and receiver are wired to each other explicitly before activation.
        health.deathManager = death;
        death.healthManager = health;
        receiver.healthManager = health;
        // Only SimpleDeathManager gets the receiver and data here; the chest's death manager gets
        // its data in the test.
        if (death is SimpleDeathManager simple)
        {
            simple.damageReceiver = receiver;
            simple.allData.DefaultData = Room.Data<SimpleDeathManagerData>(name + "Death");
        }
        return controller;
    }

    // An enemy beside the player, whose body hurts on contact: a FightCollider on a child collider, with the enemy's fight component
    static MagicCustomController Enemy(float damage, int type, float cooldown, params GameAction[] onHit)
    {
        // At x = 0.5 the hitbox's default box spans 0 to 1 and overlaps a player body at x = 0
        // from the first physics step.
        MagicCustomController owner = Body<SimpleDeathManager>("Enemy", "Enemy", 0.5f, 20f, ColType.Enemy);
        GameObject hitbox = new GameObject("Hitbox");
        hitbox.transform.SetParent(owner.transform, false);
        FightColliderData data = Room.Data<FightColliderData>(owner.name + "Contact");
        data.colliderType = ColType.Enemy;
        data.damageType = type;
        // With the override on, each hit deals the damage given here rather than the fight
        // component's value.
        data.overrideDamageFromFightComponent = true;
        data.overridedDamageValue = damage;
        data.cooldownOnSameEnemy = cooldown;
        data.onApplyDamageActionGroup = Group(onHit);
        data.onKillActionGroup = Group();
        FightCollider fight = hitbox.AddComponent<FightCollider>();
        fight.atkCols.Add(hitbox.AddComponent<BoxCollider2D>());
        fight.allData.DefaultData = data;
        ClassicFightComponent fightComponent = owner.gameObject.AddComponent<ClassicFightComponent>();
        fightComponent.fightCol = fight;
        Set(fight, "fightComp", fightComponent);
        return owner;
    }

    static OnApplyDamageActionGroup Group(params GameAction[] actions)
    {
        // The params array becomes the group's actions, so Group() with no arguments gives an
        // empty array, not null.
        OnApplyDamageActionGroup group = Room.Data<OnApplyDamageActionGroup>("Group");
        group.allActions = actions;
        return group;
    }

    static AddFlagAction FlagAction(Flag flag, bool add, bool onCaller = true)
    {
        AddFlagAction action = Room.Data<AddFlagAction>(flag.name + (add ? "Add" : "Remove"));
        action.flagsToAdd = Room.Flags(flag);
        action.addFlags = add;
        action.applyOnCaller = onCaller;
        return action;
    }

    // Private [SerializeField]s, set as the inspector does
    static void Set(object target, string field, object value)
    {
        // GetField returns null for a wrong name, so a misspelled field throws
        // NullReferenceException here instead of being skipped.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static T Spawn<T>(MagicCustomController controller) where T : MagicBehavior
    {
        // The controller collects its behaviors before activation, and the requested one is looked
        // up after.
        controller.GetAllMagicBehaviours();
        controller.gameObject.SetActive(true);
        return controller.GetSpecificBehaviorOrNull<T>();
    }

    // The receiver's ratios: fire hurts half again as much, ice not at all
    static DamageRatioPerDamageTypeData Ratios()
    {
        DamageRatioPerDamageTypeData data = Room.Data<DamageRatioPerDamageTypeData>("Ratios");
        // Physical has no entry and hits at its full value: 10 physical takes 10, fire 10 × 1.5 =
        // 15, ice 10 × 0 = 0.
        data.damageRatioPerDamageTypes = new[] { new DamageReceiver.DamageRatioPerDamageType { damageType = Fire }, new DamageReceiver.DamageRatioPerDamageType { damageType = Ice } };
        data.damageRatioPerDamageTypes[0].ratio.defaultValue = 1.5f;
        data.damageRatioPerDamageTypes[1].ratio.defaultValue = 0f;
        return data;
    }

    [Fact]
    public void AFireHitboxHurtsByTypeStealsLifeAndLeavesThePlayerInvincible()
    {
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        DamageReceiver receiver = player.GetComponent<DamageReceiver>();
        receiver.damageRatioPerDamageTypes = Ratios();
        InvincibleGameAction invincible = Room.Data<InvincibleGameAction>("Invincible");
        invincible.duration.defaultValue = 1f;
        receiver.allToDoOnReceiveDamage.DefaultData.AllActions = new GameAction[] { invincible };
        LifeStealOnHitAction lifeSteal = Room.Data<LifeStealOnHitAction>("LifeSteal");
        lifeSteal.healPercent.defaultValue = 50f;
        MagicCustomController enemy = Enemy(10f, Fire, 0.5f, lifeSteal);
        ClassicHealthManager enemyHealth = Spawn<ClassicHealthManager>(enemy);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);
        // The enemy drops from 20 to 10 first, so the life steal below has room to heal it.
        enemyHealth.ApplyDamage(10f);

        // In 0.1 s one fire hit of 10 × 1.5 = 15 leaves the player at 15, life steal of 50 % of
        // the 15 dealt heals the enemy from 10 to 17.5, and the invincible action on receiving
        // damage then blocks further hits.
        EngineLoop.Run(0.1f);

        Assert.Equal(15f, health.CurrentLife);
        Assert.Equal(Fire, receiver.LastReceivedDamageType);
        Assert.Equal(17.5f, enemyHealth.CurrentLife);
        Assert.False(receiver.CanReceiveDamage);
    }

    [Fact]
    public void AKilledEnemyRunsItsDeathActionsDisappearsAndComesBackWholeAndAChestBreaksOpen()
    {
        Flag dead = Room.Flag("FLAG_DEAD");
        MagicCustomController enemy = Body<SimpleDeathManager>("Enemy", "Enemy", 0f, 20f, ColType.Enemy);
        SimpleDeathManager death = enemy.GetComponent<SimpleDeathManager>();
        death.allData.DefaultData.toDoOnDeath = new GameAction[] { FlagAction(dead, true, false) };
        death.allData.DefaultData.toDoOnEnable = new GameAction[] { FlagAction(dead, false) };
        MagicCustomController chest = Body<DestroyableChestDeathManager>("Chest", "None", 5f, 5f, ColType.Enemy);
        DestroyableChestDeathManager chestDeath = chest.GetComponent<DestroyableChestDeathManager>();
        chestDeath.allData.DefaultData = Room.Data<DestroyableChestDeathData>("ChestDeath");
        chestDeath.allData.DefaultData.toDoOnDeath = new GameAction[] { FlagAction(dead, true) };
        GameObject closed = new GameObject("Closed"), broken = new GameObject("Broken");
        broken.SetActive(false);
        chestDeath.toDisable = new[] { closed };
        chestDeath.toEnable = new[] { broken };
        ClassicHealthManager health = Spawn<ClassicHealthManager>(enemy);
        Spawn<ClassicHealthManager>(chest);
        int deaths = 0;
        // Only the enemy's deaths are counted, so the chest's death does not add to the 1
        // asserted.
        death.OnDeath += d => deaths++;

        // 25 damage on 20 life and 5 on the chest's 5 each kill in one touch, and OnTouch returns
        // true for both.
        Assert.True(enemy.GetComponent<DamageReceiver>().OnTouch(null, 25f, default, null, null));
        Assert.True(chest.GetComponent<DamageReceiver>().OnTouch(null, 5f, default, null, null));

        Assert.Equal(1, deaths);
        Assert.True(enemy.ContainsFlag(dead));
        Assert.True(chest.ContainsFlag(dead));
        Assert.False(closed.activeSelf);
        Assert.True(broken.activeSelf);
        // Within 0.6 s of dying the enemy has deactivated its own object.
        EngineLoop.Run(0.6f);
        Assert.False(enemy.gameObject.activeSelf);

        // Reactivation restores full life of 20 and runs the enable action that clears the flag.
        enemy.gameObject.SetActive(true);
        Assert.Equal(20f, health.CurrentLife);
        Assert.False(enemy.ContainsFlag(dead));
    }

    [Fact]
    public void HealingAndTemporaryHealthMoveThePlayerAcrossItsLifeThresholdBothWays()
    {
        Flag wounded = Room.Flag("FLAG_WOUNDED");
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        UserControllableSimple user = player.gameObject.AddComponent<UserControllableSimple>();
        user.allData.DefaultData = Room.Data<UserControllableData>("PlayerUser");
        // The threshold spans 0 to half of max life: 20 damage leaves 10/30 ≈ 0.33, inside, adding
        // the flag; healing 10 gives 20/30 ≈ 0.67, outside, removing it.
        LifeThresholdBehaviorData.Threshold low = new LifeThresholdBehaviorData.Threshold { lifeThreshold = new Vector2(0f, 0.5f) };
        low.enterThresholdActions.Add(FlagAction(wounded, true));
        low.exitThresholdActions.Add(FlagAction(wounded, false));
        LifeThresholdBehavior threshold = player.gameObject.AddComponent<LifeThresholdBehavior>();
        threshold.data = Room.Data<LifeThresholdBehaviorData>("PlayerThresholds");
        threshold.data.lifeAnimThresholds.Add(low);
        threshold.healthManager = player.GetComponent<ClassicHealthManager>();
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);
        user.healthManager = health;
        HealPlayerAction heal = Room.Data<HealPlayerAction>("Heal");
        heal.handleValue.defaultValue = 10f;
        AddTemporaryHealthGameAction shield = Room.Data<AddTemporaryHealthGameAction>("Shield");
        shield.tempHealthData = Room.Data<TemporaryHealthData>("ShieldHealth");
        shield.tempHealthData.tempHealthValue = 10f;

        health.ApplyDamage(20f);
        Assert.True(player.ContainsFlag(wounded));
        heal.Action(user);
        Assert.Equal(20f, health.CurrentLife);
        Assert.False(player.ContainsFlag(wounded));
        // Temporary health of 10 raises both values: life 20 + 10 = 30, max life 30 + 10 = 40.
        shield.Action(user);

        Assert.Equal(30f, health.CurrentLife);
        Assert.Equal(40f, health.CurrentMaxLife);
    }

    /// <summary>
    /// Each row is mask type, mask, hit type and life left after one 10-damage hit on 30. None
    /// applies only the ratios; OnlyWhenType takes a hit only when its type shares a bit with the
    /// mask, and -1 shares every bit but has no ratio, so it takes 10; IgnoreType drops hits of the
    /// masked type and lets others through at their ratio.
    /// </summary>
    [Theory]
    [InlineData(DamageReceiver.DamageTypeMaskType.None, 0, Fire, 15f)]
    [InlineData(DamageReceiver.DamageTypeMaskType.None, 0, Ice, 30f)]
    [InlineData(DamageReceiver.DamageTypeMaskType.OnlyWhenType, Fire, Physical, 30f)]
    [InlineData(DamageReceiver.DamageTypeMaskType.OnlyWhenType, Fire | Ice, Fire, 15f)]
    [InlineData(DamageReceiver.DamageTypeMaskType.OnlyWhenType, Fire, -1, 20f)]
    [InlineData(DamageReceiver.DamageTypeMaskType.IgnoreType, Fire, Fire, 30f)]
    [InlineData(DamageReceiver.DamageTypeMaskType.IgnoreType, Fire, Physical, 20f)]
    public void TheReceiversRatiosAndTypeMaskDecideWhatAHitTakes(DamageReceiver.DamageTypeMaskType maskType, int mask, int type, float lifeLeft)
    {
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        DamageReceiver receiver = player.GetComponent<DamageReceiver>();
        receiver.damageRatioPerDamageTypes = Ratios();
        receiver.maskType = maskType;
        receiver.damageTypeMask = mask;
        MagicCustomController enemy = Enemy(10f, type, 0.5f);
        Spawn<ClassicHealthManager>(enemy);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);

        EngineLoop.Run(0.1f);

        Assert.Equal(lifeLeft, health.CurrentLife);
    }

    [Fact]
    public void AHitboxThatStaysTouchingHitsAgainOnlyAfterItsCooldownAndNotWhileInvincible()
    {
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        MagicCustomController enemy = Enemy(5f, Physical, 0.5f);
        Spawn<ClassicHealthManager>(enemy);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);

        // The hitbox stays on the player: the first hit lands at once, 30 → 25, and the next only
        // after the 0.5 s cooldown, inside the second 0.3 s, 25 → 20.
        EngineLoop.Run(0.3f);
        Assert.Equal(25f, health.CurrentLife);
        EngineLoop.Run(0.3f);
        Assert.Equal(20f, health.CurrentLife);

        // One second of invincibility: no hit lands in the first 0.8 s though the cooldown has
        // passed, and after it ends one more lands within the next 0.8 s, 20 → 15.
        player.GetComponent<DamageReceiver>().AddInvincibleSource(this, false, false, 1f);
        EngineLoop.Run(0.8f);
        Assert.Equal(20f, health.CurrentLife);
        EngineLoop.Run(0.8f);
        Assert.Equal(15f, health.CurrentLife);
    }

    [Fact]
    public void AControllerDiesOnceRunsTheKillGroupAndTakesNoMoreHits()
    {
        Flag hit = Room.Flag("FLAG_HIT"), killed = Room.Flag("FLAG_KILLED");
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        // With disappearAtEnd off the dead player stays active and still touching the hitbox for
        // the rest of the second.
        player.GetComponent<SimpleDeathManager>().allData.DefaultData.disappearAtEnd = false;
        // 50 damage on 30 life kills with the first hit, and the 0.1 s cooldown gives the hitbox
        // many more chances during the run.
        MagicCustomController enemy = Enemy(50f, Physical, 0.1f, FlagAction(hit, true));
        enemy.GetComponentInChildren<FightCollider>(true).allData.DefaultData.onKillActionGroup = Group(FlagAction(killed, true));
        Spawn<ClassicHealthManager>(enemy);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);
        int deaths = 0;
        health.deathManager.OnDeath += d => deaths++;

        EngineLoop.Run(1f);
        // A direct hit after death leaves life at 0 and raises no second OnDeath.
        health.ApplyDamage(10f);

        Assert.Equal(1, deaths);
        Assert.Equal(0f, health.CurrentLife);
        Assert.True(enemy.ContainsFlag(killed));
        // The killing hit ran the kill group, adding killed, and not the apply-damage group, which
        // would have added hit.
        Assert.False(enemy.ContainsFlag(hit));
    }

    [Fact]
    public void TemporaryHealthTakesTheHitsFirstThenEnds()
    {
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);
        TemporaryHealthData shield = Room.Data<TemporaryHealthData>("Shield");
        shield.tempHealthValue = 10f;
        shield.healthDecay = false;
        health.AddTemporaryHealth(shield);

        // A shield of 10 on 30 life reads as 40, and the 4 comes off the shield: 40 → 36.
        health.ApplyDamage(4f);
        Assert.Equal(36f, health.CurrentLife);
        // The 10 hit uses the shield's remaining 6 and takes the other 4 from life, 30 → 26, then
        // the shield is gone and max life is back at 30.
        health.ApplyDamage(10f);
        Assert.Null(health.TemporaryHealth);
        Assert.Equal(26f, health.CurrentLife);
        Assert.Equal(30f, health.CurrentMaxLife);

        health.AddTemporaryHealth(shield);
        // With decay off the shield still ends within 5.5 s, taking its 10 back off the shown
        // life, 36 → 26.
        EngineLoop.Run(5.5f);
        Assert.Null(health.TemporaryHealth);
        Assert.Equal(26f, health.CurrentLife);
    }

    [Fact]
    public void AMinimumLifeGivesNoLifeForAHitThatTemporaryHealthTakes()
    {
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);
        health.allData.DefaultData.minHP = true;
        TemporaryHealthData shield = Room.Data<TemporaryHealthData>("Shield");
        shield.tempHealthValue = 10f;
        shield.healthDecay = false;
        health.AddTemporaryHealth(shield);

        // Both hits fall on the shield, 40 − 4 − 4 = 32, and minHP adds no life for them.
        health.ApplyDamage(4f);
        health.ApplyDamage(4f);
        Assert.Equal(32f, health.CurrentLife);
    }

    [Fact]
    public void ADelayedBurstOfAFightColliderHurtsWithTheFightComponentItWasGivenOverTheColliderBox()
    {
        // At x = 11.4 the player is far from the shooter's hitbox at 0 to 1 and is overlapped only
        // by the bullet's 2 × 2 box centered at 10, which reaches x = 11.
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 11.4f, 30f, ColType.Player);
        MagicCustomController shooter = Enemy(10f, Physical, 0.5f);
        GameObject bulletRoot = new GameObject("Bullet");
        bulletRoot.SetActive(false);
        bulletRoot.transform.position = new Vector3(10f, 0f, 0f);
        MagicCustomController bullet = bulletRoot.AddComponent<MagicCustomController>();
        bullet.controllerType = "Enemy";
        BoxCollider2D box = bulletRoot.AddComponent<BoxCollider2D>();
        (box.isTrigger, box.size) = (true, new Vector2(2f, 2f));
        FightCollider fight = bulletRoot.AddComponent<FightCollider>();
        fight.atkCols.Add(box);
        fight.allData.DefaultData = Room.Data<FightColliderData>("BulletContact");
        fight.allData.DefaultData.colliderType = ColType.Enemy;
        ApplyDamageUsingFightColliderAction burst = Room.Data<ApplyDamageUsingFightColliderAction>("Burst");
        burst.fightData = Room.Data<FightColliderData>("BurstData");
        // ~0 sets every bit, so the burst's raycast mask covers every layer.
        burst.fightData.raycastMask = ~0;
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);
        ClassicFightComponent shooterFight = shooter.GetComponent<ClassicFightComponent>();
        Spawn<ClassicHealthManager>(shooter);
        // The bullet takes the shooter's fight component, whose collider damage is then set to 4,
        // and with no override in the burst data the hit deals those 4: 30 − 4 = 26.
        Spawn<FightCollider>(bullet).ChangeFightComponent(shooterFight);
        shooterFight.fightCol.CurrentDamage = 4f;

        burst.Action(fight);
        EngineLoop.Run(0.2f);

        Assert.Equal(26f, health.CurrentLife);
    }

    [Fact]
    public void ApplyDamageSelfActionHurtsItsOwnController()
    {
        MagicCustomController enemy = Enemy(10f, Physical, 0.5f);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(enemy);
        ApplyDamageSelfAction hurtSelf = Room.Data<ApplyDamageSelfAction>("HurtSelf");
        hurtSelf.damage = 5f;

        // Five damage on its own 20 life leaves 15, and with no player in the scene its contact
        // hitbox hits nothing.
        hurtSelf.Action(enemy);

        Assert.Equal(15f, health.CurrentLife);
    }

    [Fact]
    public void ADamageZoneThatKillsRunsTheKillGroup()
    {
        const int Receiver = 9;
        LayerMask.SetLayerName(Receiver, "Receiver");
        Flag killed = Room.Flag("FLAG_KILLED");
        MagicCustomController player = Body<SimpleDeathManager>("Player", "Player", 0f, 30f, ColType.Player);
        player.gameObject.layer = Receiver;
        // The enemy's contact damage is 0 and it is moved to x = 5, so only the blast can hurt the
        // player.
        MagicCustomController enemy = Enemy(0f, Physical, 0.5f);
        enemy.transform.position = new Vector3(5f, 0f, 0f);
        ApplyDamageInRadiusAction blast = Room.Data<ApplyDamageInRadiusAction>("Blast");
        // Centered on the enemy at x = 5, a radius of 8 reaches the player at x = 0.
        blast.radius = 8f;
        blast.centerType = ApplyDamageInRadiusAction.CenterType.controller;
        blast.fightData = Room.Data<FightColliderData>("BlastHit");
        blast.fightData.colliderType = ColType.Enemy;
        blast.fightData.overrideDamageFromFightComponent = true;
        blast.fightData.overridedDamageValue = 50f;
        blast.fightData.onApplyDamageActionGroup = Group();
        blast.fightData.onKillActionGroup = Group(FlagAction(killed, true));
        ClassicFightComponent fightComponent = Spawn<ClassicFightComponent>(enemy);
        ClassicHealthManager health = Spawn<ClassicHealthManager>(player);

        blast.Action(fightComponent);
        // One step lets the blast land: 50 damage on 30 life kills, so the kill group flags the
        // enemy.
        EngineLoop.Step();

        Assert.Equal(0f, health.CurrentLife);
        Assert.True(enemy.ContainsFlag(killed));
    }
}
