/*
 * Builds projectile prefabs by hand and registers them as addressable assets, so every shot goes
 * through ProjectileAttackBehavior and the pool as in play. Shooter fires from a weapon child at
 * (1, 0.5), and Target and Wall place enemies and walls along the x axis. Because of this, the
 * times, distances and lives in the assertions are straight-line arithmetic at the speed passed to
 * Bullet. Tests check positions, velocities, remaining life and whether objects are active.
 */
using System.Reflection;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using ColType = FightColliderIgnoreManager.ColType;
using DestroyOn = OnHitCollidersData.DestroyOnHitBehavior;

// Projectiles shot by attacks and actions, flying, hitting, bouncing and deflected; lasers and trails
public class ProjectileTests : EngineTest
{
    /// <summary>
    /// The constructor names these layer indices. Target puts enemies on Receiver, and Wall puts
    /// walls on Ground.
    /// </summary>
    const int Ground = 8, Receiver = 9;

    public ProjectileTests()
    {
        LayerMask.SetLayerName(Ground, "Ground");
        LayerMask.SetLayerName(Receiver, "Receiver");
        Room.StartedRun();
    }

    // A bullet prefab as the game's: a body flying one way, a fight collider, destroyed after its life or on what it hits
    static MagicCustomController Bullet(float speed, float life, DestroyOn destroyOn)
    {
        MagicCustomController bullet = Inactive("Bullet");
        GameObject root = bullet.gameObject;
        bullet.controllerType = "Projectile";
        Rigidbody2D body = root.AddComponent<Rigidbody2D>();
        body.gravityScale = 0f;
        bullet.allCollidersHandler = Child(root, "Colliders");
        BoxCollider2D box = bullet.allCollidersHandler.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.2f, 0.2f);
        FightColliderData hit = Room.Data<FightColliderData>("BulletHit");
        // A Player-type fight collider is what the Enemy-type receivers set by Target take damage
        // from. The one second cooldown allows only one hit per target in these runs.
        hit.colliderType = ColType.Player;
        hit.cooldownOnSameEnemy = 1f;
        hit.onApplyDamageActionGroup = hit.onKillActionGroup = Room.Data<OnApplyDamageActionGroup>("BulletOnHit");
        // Damage and kill share one action group, and it holds no actions.
        hit.onApplyDamageActionGroup.allActions = new GameAction[0];
        FightCollider fight = bullet.allCollidersHandler.AddComponent<FightCollider>();
        fight.atkCols.Add(box);
        fight.allData.DefaultData = hit;
        OneDirectionMovementBehavior move = root.AddComponent<OneDirectionMovementBehavior>();
        (move.rigidB2D, move.physicColComps) = (body, new Collider2D[] { box });
        move.allData.DefaultData = Room.Data<ControllerMovementData>("BulletMove");
        // A maximum of 100 keeps the given speed from being capped. At speed 10 the bullet covers
        // 4 units in 0.4 seconds.
        move.allData.DefaultData.maxSpeedX = move.allData.DefaultData.maxSpeedY = 100f;
        move.allData.DefaultData.speedXHandle.defaultValue = speed;
        move.allOneDirData.DefaultData = Room.Data<OneDirectionMovementData>("BulletOneDir");
        SimpleProjectileBehavior projectile = root.AddComponent<SimpleProjectileBehavior>();
        ProjectileDestroyBehavior destroy = root.AddComponent<ProjectileDestroyBehavior>();
        (projectile.move, projectile.fightCollider, projectile.destroyB) = (move, fight, destroy);
        (destroy.move, destroy.projectileBehavior) = (move, projectile);
        destroy.allData.DefaultData = Room.Data<ProjectileDestroyData>("BulletLife");
        // The bullet ends after life seconds if nothing else has ended it. destroyOn picks which
        // hits end it, and None lets it fly on.
        destroy.allData.DefaultData.timeBeforeDestroy = life;
        destroy.allData.DefaultData.destroyOnHit = destroyOn;
        // The listener sits beside the box on the colliders child, so the destroy behaviour hears
        // what the box touches.
        destroy.triggerListeners.Add(bullet.allCollidersHandler.AddComponent<TriggerListener>());
        // Behaviours are gathered here, so anything added later needs another gather, as the
        // bounce test does.
        bullet.GetAllMagicBehaviours();
        return bullet;
    }

    static MagicCustomController Inactive(string name)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        return root.AddComponent<MagicCustomController>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static MagicAsset Asset(string guid, MagicCustomController prefab)
    {
        Addressables.Register(guid, Room.Prefab(prefab.gameObject));
        return new MagicAsset(guid);
    }

    // An enemy to be hit: a body, health, a damage receiver on the receiver layer
    static ClassicHealthManager Target(float x, float life)
    {
        MagicCustomController controller = Inactive("Target");
        GameObject root = controller.gameObject;
        root.layer = Receiver;
        root.transform.position = new Vector3(x, 0f, 0f);
        controller.controllerType = "Enemy";
        root.AddComponent<Rigidbody2D>().gravityScale = 0f;
        DamageReceiver receiver = Room.Damageable(root, "Target", life);
        // colliderType is private, so reflection sets it by name. If the field were renamed,
        // GetField would return null and SetValue would throw.
        typeof(DamageReceiver).GetField("colliderType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(receiver, ColType.Enemy);
        controller.GetAllMagicBehaviours();
        root.SetActive(true);
        return receiver.healthManager;
    }

    // A shooter whose attack picks its bullet and shoots it from its weapon, as an enemy's attack set holds it
    static (ClassicFightComponent, Attack) Shooter(MagicAsset bullet, params ProjectileSpawnModifier[] modifiers)
    {
        MagicCustomController shooter = Inactive("Shooter");
        GameObject root = shooter.gameObject;
        shooter.controllerType = "Player";
        ClassicFightComponent fight = root.AddComponent<ClassicFightComponent>();
        fight.animContr = root.AddComponent<ControllerAnimation>();
        fight.animContr.Animator = root.AddComponent<Animator>();
        EnemyShootTargetManager aim = root.AddComponent<EnemyShootTargetManager>();
        aim.allData.DefaultData = Room.Data<EnemyShootTargetData>("Aim");
        // With instantiateOnPlayerDirection off, shots in these tests leave along +x, as the
        // expected positions and velocities show.
        aim.allData.DefaultData.instantiateOnPlayerDirection = false;
        aim.projectileSpawnPos = Child(root, "Weapon").transform;
        // A new bullet appears at (1, 0.5), the height at which walls and the shield are centred.
        aim.projectileSpawnPos.localPosition = new Vector3(1f, 0.5f, 0f);
        root.AddComponent<ChangeNextProjectileToUse>().shootTarget = aim;
        ProjectileAttackBehavior shootBehavior = root.AddComponent<ProjectileAttackBehavior>();
        (shootBehavior.fightComp, shootBehavior.shootTarget) = (fight, aim);
        shooter.GetAllMagicBehaviours();
        root.SetActive(true);

        ChangeNextProjectileToUseData pick = Room.Data<ChangeNextProjectileToUseData>("Pick");
        pick.bullet = bullet;
        ProjectileAttackData shoot = Room.Data<ProjectileAttackData>("Shoot");
        // Modifiers are kept in the order given, which the order test depends on.
        shoot.modifiers.AddRange(modifiers);
        Attack attack = Room.Data<Attack>("Shot");
        attack.allData.DefaultData.playAttackAnimation = false;
        // Each hit takes 4 life, leaving 6 of a target's 10.
        attack.allData.DefaultData.damageHandle.defaultValue = 4f;
        // The pick data is listed ahead of the shoot data.
        attack.allData.DefaultData.allPossibleSubBehaviorData = new AttackSubBehaviorData[] { pick, shoot };
        attack.ChooseMe();
        return (fight, attack);
    }

    [Fact]
    public void AnAttackShootsAPooledBulletFromTheWeaponThatHitsAndComesBackForTheNextShot()
    {
        ClassicHealthManager target = Target(5f, 10f);
        // The bullet moves at 10 units per second and ends on enemies. From x 1 it reaches the
        // target at 5 in about 0.4 seconds, inside the one second run.
        MagicAsset asset = Asset("bullet-guid", Bullet(10f, 2f, DestroyOn.Enemies));
        (ClassicFightComponent fight, Attack attack) = Shooter(asset);
        // One step lets the shooter's components start before the first attack.
        EngineLoop.Step();

        fight.PerformAttack(attack);
        SimpleProjectileBehavior first = Object.FindObjectOfType<SimpleProjectileBehavior>();
        Assert.Equal(new Vector3(1f, 0.5f, 0f), first.transform.position);
        EngineLoop.Run(1f);

        // One hit of 4 leaves 6, and the bullet is inactive again. The next attack reactivates
        // that same object instead of building a new one.
        Assert.Equal(6f, target.CurrentLife, 3);
        Assert.False(first.gameObject.activeSelf);
        fight.PerformAttack(attack);
        Assert.True(first.gameObject.activeSelf);
    }

    // A laser shot as a projectile, with a wall 3.5 ahead of it and a reach of 10
    [Fact]
    public void AnIntermittentLaserGrowsUpToTheWallStaysThenShrinksAndGoesOff()
    {
        // The wall's default 1 by 1 box, centred at x 4, puts its face at 3.5, where the beam must
        // stop.
        Wall(4f);
        MagicCustomController laser = Inactive("Laser");
        GameObject root = laser.gameObject;
        laser.allCollidersHandler = Child(root, "Colliders");
        StaticProjectileBehaviour projectile = root.AddComponent<StaticProjectileBehaviour>();
        GameObject beam = Child(root, "Beam");
        AdaptLaser adapt = Laser(beam, beam);
        adapt.target = Child(beam, "End").transform;
        adapt.proj = projectile;
        IntermittentLaser intermittent = root.AddComponent<IntermittentLaser>();
        intermittent.adaptLaser = adapt;
        intermittent.allData.DefaultData = Room.Data<IntermittentLaserData>("LaserTimes");
        intermittent.allData.DefaultData.idleTime = 1f;
        laser.GetAllMagicBehaviours();
        root.SetActive(true);
        // The laser starts as a projectile heading along Vector2.right at speed 1.
        ProjectileSpawner.InitProjectile(laser, null, Vector2.right, 1f, null, null);

        // Sampled at 0.25 seconds (growing, between 2 and 3), at 1.75 (full length of 3.5, with
        // the line's far point at y 3.5), at 2.85 (shrinking, between 1.5 and 3) and at 3.25 (beam
        // off). The one second idle time is part of this timeline.
        EngineLoop.Run(0.25f);
        float growing = adapt.target.position.x;
        EngineLoop.Run(1.5f);
        float full = adapt.target.position.x;
        Vector3 line = adapt.startTransform[0].GetPosition(1);
        EngineLoop.Run(1.1f);
        float shrinking = adapt.target.position.x;
        EngineLoop.Run(0.4f);

        Assert.InRange(growing, 2f, 3f);
        Assert.Equal(3.5f, full, 2);
        Assert.Equal(3.5f, line.y, 2);
        Assert.InRange(shrinking, 1.5f, 3f);
        Assert.False(beam.activeSelf);
    }

    // A laser drawing its line from a child, the line with the material that the prefab's renderer holds
    static AdaptLaser Laser(GameObject on, GameObject lineOn)
    {
        AdaptLaser laser = on.AddComponent<AdaptLaser>();
        laser.allData.DefaultData = Room.Data<LaserData>("Laser");
        // The line renderer can be on another object than the laser, and its far point is read at
        // index 1.
        laser.startTransform = new[] { lineOn.AddComponent<LineRenderer>() };
        laser.startTransform[0].sharedMaterial = new Material((Shader)null);
        laser.updatedTransform = new AdaptLaser.TransformAndScale[0];
        return laser;
    }

    [Fact]
    public void ATrailSpawnedByAnActionFollowsItsCasterAndStretchesItsLaserBehindIt()
    {
        MagicCustomController trail = Inactive("Trail");
        GameObject root = trail.gameObject;
        TrailFollower follower = root.AddComponent<TrailFollower>();
        // The end is kept at the caster's position plus this offset, one unit behind on x.
        follower.offset = new Vector3(-1f, 0f, 0f);
        follower.toMove = Child(root, "End").transform;
        follower.adaptLaser = Laser(root, Child(root, "Line"));
        // The trigger collider on the trail root is sized along with the line.
        follower.adaptLaser.laserCollider = root.AddComponent<BoxCollider2D>();
        follower.adaptLaser.laserCollider.isTrigger = true;
        trail.GetAllMagicBehaviours();
        SpawnTrailColliderAction spawnTrail = Room.Data<SpawnTrailColliderAction>("SpawnTrail");
        spawnTrail.toSpawn = Asset("trail-guid", trail);
        MagicCustomController runner = Room.Controller("Runner", "Player", typeof(ClassicFightComponent));
        runner.gameObject.SetActive(true);

        spawnTrail.Action(runner.GetSpecificBehaviorOrNull<ClassicFightComponent>());
        // The action spawns the trail at the runner, which then moves to x 4 before one step.
        runner.transform.position = new Vector3(4f, 0f, 0f);
        EngineLoop.Step();

        TrailFollower spawned = Object.FindObjectOfType<TrailFollower>();
        // The trail stays at the origin where it was spawned while its end follows the runner to 4
        // - 1 = 3. Both the line's far point and the trigger's height therefore measure 3.
        Assert.Equal(Vector3.zero, spawned.transform.position);
        Assert.Equal(new Vector3(3f, 0f, 0f), spawned.toMove.position);
        Assert.Equal(3f, spawned.adaptLaser.startTransform[0].GetPosition(1).y, 3);
        Assert.Equal(3f, spawned.adaptLaser.laserCollider.size.y, 3);
    }

    #region Rules
    /// <summary>
    /// Centred at y 0.5, the 1 by 1 box spans y 0 to 1, which covers the shot height, and its left
    /// face is at x - 0.5. The static body keeps it from moving when hit.
    /// </summary>
    static void Wall(float x)
    {
        GameObject wall = new GameObject("Wall") { layer = Ground };
        wall.transform.position = new Vector3(x, 0.5f, 0f);
        wall.AddComponent<BoxCollider2D>();
        wall.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
    }

    /// <summary>
    /// Registers the bullet, builds a shooter, steps once and fires. It returns the controller of
    /// the first SimpleProjectileBehavior found, which here is the only shot.
    /// </summary>
    static MagicCustomController Shoot(MagicCustomController bullet, params ProjectileSpawnModifier[] modifiers)
    {
        (ClassicFightComponent fight, Attack attack) = Shooter(Asset("bullet-guid", bullet), modifiers);
        EngineLoop.Step();
        fight.PerformAttack(attack);
        return Object.FindObjectOfType<SimpleProjectileBehavior>().controller;
    }

    static T Modifier<T>(System.Action<T> fill) where T : ProjectileSpawnModifier
    {
        // Each modifier asset is named after its type, and fill sets its fields before it is
        // returned.
        T modifier = Room.Data<T>(typeof(T).Name);
        fill(modifier);
        return modifier;
    }

    // The trajectory turned a quarter up, the spawn moved one ahead, the speed set twice: each applies on what the ones before left
    [Theory]
    [InlineData(true, 1f, 1.5f)]
    [InlineData(false, 2f, 0.5f)]
    public void SpawnModifiersApplyInTheirOrder(bool turnFirst, float x, float y)
    {
        ProjectileSpawnModifier turn = Modifier<TrajectoryOffsetProjectileModifier>(m => m.angleOffset = 90f);
        ProjectileSpawnModifier ahead = Modifier<SpawnPositionOffsetProjectileModifier>(m => m.offset = Vector2.right);
        ProjectileSpawnModifier fast = Modifier<SpeedProjectileModifier>(m => m.speedMultiplier = 2f);
        ProjectileSpawnModifier slow = Modifier<SpeedProjectileModifier>(m => m.speedMultiplier = 0.5f);

        // The weapon is at (1, 0.5) and shots head +x. Turning first points the trajectory to +y,
        // and the one unit offset is then applied along it, giving (1, 1.5). Offsetting first
        // moves the spawn along +x to (2, 0.5) before the turn. Either way the shot flies up.
        MagicCustomController shot = Shoot(Bullet(10f, 2f, DestroyOn.None), turnFirst ? turn : ahead, turnFirst ? ahead : turn, fast, slow);
        Assert.Equal(new Vector2(x, y), (Vector2)shot.transform.position);
        EngineLoop.Run(0.05f);

        // The second speed multiplier replaces the first: 10 × 0.5 = 5, where 10 × 2 × 0.5 would
        // give 10.
        Assert.Equal(0f, shot.GetComponent<Rigidbody2D>().velocity.x, 3);
        Assert.Equal(5f, shot.GetComponent<Rigidbody2D>().velocity.y, 3);
    }

    [Theory]
    [InlineData(0, 10f)]
    [InlineData(1, 6f)]
    public void ABulletPiercesAsManyEnemiesAsItsPierceCount(int pierce, float secondLife)
    {
        // Targets sit at x 3 and 6 with 10 life, and each hit takes 4. With a pierce count of 0
        // the bullet ends on the first target, so the second keeps 10. With 1 it passes the first
        // and ends on the second, leaving 6. Either way it is inactive after a second.
        ClassicHealthManager first = Target(3f, 10f), second = Target(6f, 10f);
        MagicCustomController bullet = Bullet(10f, 2f, DestroyOn.Enemies);
        ProjectileDestroyBehavior destroy = bullet.GetComponent<ProjectileDestroyBehavior>();
        destroy.allPiercingData.DefaultData = Room.Data<PiercingProjectileData>("Pierce");
        destroy.allPiercingData.DefaultData.toPierce = DestroyOn.Enemies;
        destroy.allPiercingData.DefaultData.pierceCount = pierce;

        MagicCustomController shot = Shoot(bullet);
        EngineLoop.Run(1f);

        Assert.Equal(6f, first.CurrentLife, 3);
        Assert.Equal(secondLife, second.CurrentLife, 3);
        Assert.False(shot.gameObject.activeSelf);
    }

    [Fact]
    public void ABouncingBulletComesBackFromTheWallInsteadOfBeingDestroyedThere()
    {
        Wall(4f);
        MagicCustomController bullet = Bullet(10f, 2f, DestroyOn.Ground);
        // The bounce is added after Bullet gathered behaviours, so they are gathered again. It is
        // handed the one-way movement to change, so a Ground hit turns the bullet round instead of
        // ending it.
        ProjectileBounceOnGround bounce = bullet.allCollidersHandler.AddComponent<ProjectileBounceOnGround>();
        bounce.allData.DefaultData = Room.Data<ProjectileBounceOnGroundData>("Bounce");
        bounce.allData.DefaultData.toDoOnRebound = new System.Collections.Generic.List<GameAction>();
        bounce.toChange = bullet.GetComponent<OneDirectionMovementBehavior>();
        (bounce.destroy, bounce.projBehavior) = (bullet.GetComponent<ProjectileDestroyBehavior>(), bullet.GetComponent<ProjectileBehavior>());
        bullet.GetAllMagicBehaviours();

        MagicCustomController shot = Shoot(bullet);
        // From x 1 at 10 units per second, the bullet meets the face at 3.5 after 0.25 seconds and
        // returns for 0.15 seconds, about 1.5 units. At 0.4 seconds it is near x 2 and moving at
        // -10.
        EngineLoop.Run(0.4f);

        Assert.True(shot.gameObject.activeSelf);
        Assert.Equal(-10f, shot.GetComponent<Rigidbody2D>().velocity.x, 3);
        Assert.InRange(shot.transform.position.x, 1f, 3f);
    }

    // A shield ahead of the shot turns the bullet by its kind of deflect and halves its speed, once
    [Theory]
    [InlineData(DeflectProjectileData.DeflectType.ProjectileDecideNewDirection, -1f)]
    [InlineData(DeflectProjectileData.DeflectType.Reflect, -1f)]
    [InlineData(DeflectProjectileData.DeflectType.Random, 1f)]
    [InlineData(DeflectProjectileData.DeflectType.ReflectAndRandom, -1f)]
    public void AShieldDeflectsABulletByItsKindOnce(DeflectProjectileData.DeflectType kind, float side)
    {
        MagicCustomController shieldController = Inactive("Shield");
        GameObject root = shieldController.gameObject;
        root.transform.position = new Vector3(4f, 0.5f, 0f);
        root.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        GameObject zone = Child(root, "DeflectZone");
        zone.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 1f);
        CollidingEnumerator enumerator = zone.AddComponent<CollidingEnumerator>();
        (enumerator.mask, enumerator.onCollision, enumerator.needToBePlayerOrControlled, enumerator.testRootObject) = (~0, true, false, false);
        DeflectProjectileBehavior shield = root.AddComponent<DeflectProjectileBehavior>();
        shield.collidingEnumerator = enumerator;
        shield.data = Room.Data<DeflectProjectileData>("Deflect");
        (shield.data.deflectType, shield.data.normalType, shield.data.deflectStatusNeedtoBeActivated) = (kind, DeflectProjectileData.NormalType.ControllerToController, false);
        // Halving on deflection takes 10 to 5, while a second deflection would give 2.5. A
        // magnitude of 5 after 0.5 seconds therefore shows a single deflection.
        shield.data.speedRatioBulletAfterDeflect = 0.5f;
        shieldController.GetAllMagicBehaviours();
        root.SetActive(true);

        MagicCustomController shot = Shoot(Bullet(10f, 2f, DestroyOn.None));
        EngineLoop.Run(0.5f);

        Vector2 velocity = shot.GetComponent<Rigidbody2D>().velocity;
        // Random is expected to leave the shot heading +x, while the other three kinds send it
        // back toward -x.
        Assert.Equal(side, Mathf.Sign(velocity.x));
        Assert.Equal(5f, velocity.magnitude, 3);
    }
    #endregion
}
