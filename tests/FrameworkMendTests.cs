/*
 * Covers framework parts the game's scripts lean on: spawning an FX with no FXLimitManager,
 * returning a pooled projectile, spawning loot after loading, and FightZoom's error log. Asset
 * registers a prefab made from a scene object with Addressables under a guid and returns a
 * MagicAsset for it, so actions and PoolManager load by that guid. Tests then run the loop for a
 * set time and check positions, activity and pool reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DefaultNamespace.General;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// The framework's singletons, pool, loading steps and asserts, as the game's scripts rely on them
public class FrameworkMendTests : EngineTest
{
    private static MagicAsset Asset(string guid, GameObject prefab)
    {
        Addressables.Register(guid, Room.Prefab(prefab));
        return new MagicAsset(guid);
    }

    #region Singletons
    [Fact]
    public void AnFxSpawnsInASceneWithoutFxLimitManager()
    {
        SpawnFxAction spawnFx = ScriptableObject.CreateInstance<SpawnFxAction>();
        spawnFx.fxToSpawn = Asset("spark-guid", new GameObject("Spark"));
        GameObject caller = new GameObject("Caller");
        caller.transform.position = new Vector3(3f, 1f, 0f);

        // The spawned instance must sit at the caller's position (3, 1, 0) while no FXLimitManager
        // exists.
        spawnFx.Action(caller.transform);

        Assert.False(FXLimitManager.Exists);
        Assert.Equal(new Vector3(3f, 1f, 0f), spawnFx.Instanciated.transform.position);
    }
    #endregion

    #region Pool
    [Fact]
    public void AProjectileWithoutPooledObjectGoesBackToThePoolAtTheEndOfItsLifeWithItsCollidersTurnedBack()
    {
        Room.Camera();
        Room.Managers();
        MagicCustomController bolt = Room.Controller("Bolt", "None", typeof(SimpleProjectileBehavior), typeof(ProjectileDestroyBehavior));
        bolt.allCollidersHandler = new GameObject("Colliders");
        bolt.allCollidersHandler.transform.SetParent(bolt.transform);
        // The prefab's collider holder is set to 30° about z; the instance's holder is later
        // turned to 90° so its return to 30° on pooling can be seen.
        bolt.allCollidersHandler.transform.localRotation = Quaternion.Euler(0f, 0f, 30f);
        ProjectileDestroyData life = Room.Data<ProjectileDestroyData>("BoltLife");
        life.timeBeforeDestroy = 0.2f;
        ProjectileDestroyBehavior destroy = bolt.GetComponentInChildren<ProjectileDestroyBehavior>(true);
        destroy.projectileBehavior = bolt.GetComponentInChildren<ProjectileBehavior>(true);
        destroy.allData.DefaultData = life;
        MagicAsset asset = Asset("bolt-guid", bolt.gameObject);

        // Item1 is the GameObject of the returned tuple.
        GameObject shot = PoolManager.InstantiateAtPos(asset, Vector3.zero).Item1;
        Transform colliders = shot.GetComponent<MagicCustomController>().allCollidersHandler.transform;
        colliders.localRotation = Quaternion.Euler(0f, 0f, 90f);
        // With a 0.2 s lifetime, 0.5 s of loop time must deactivate the bolt, bring its holder
        // back to 30° (to three decimals) and make the next InstantiateAtPos for the asset return
        // the same object.
        EngineLoop.Run(0.5f);

        Assert.False(shot.activeSelf);
        Assert.Equal(30f, colliders.localRotation.eulerAngles.z, 3);
        Assert.Same(shot, PoolManager.InstantiateAtPos(asset, Vector3.zero).Item1);
    }
    #endregion

    #region Loading
    [Fact]
    public void ALootSpawnsAsSoonAsLoadingHasPrepooled()
    {
        Room.Managers();
        GameObject level = new GameObject("Level");
        level.AddComponent<LevelManager>();
        level.AddComponent<ResourceLoader>();
        RandomList loot = Room.Data<RandomList>("ChestLoot");
        AssetAndWeight coin = new AssetAndWeight { asset = Asset("coin-guid", Room.Controller("Coin", "None").gameObject), weight = 1f };
        // The coin is the list's only entry, with weight 1.
        loot.allAssets = new AndOrObjectList { type = AndOrObjectList.Type.Or, allAssets = new List<ObjectContainer> { coin } };
        MagicCustomController chest = Room.Controller("Chest", "None", typeof(LootBehavior));
        LootBehavior lootBehavior = chest.GetComponentInChildren<LootBehavior>(true);
        lootBehavior.loot = loot;
        chest.gameObject.SetActive(true);
        // The first 0.1 s run lets loading prepool before DoLoot is called.
        EngineLoop.Run(0.1f);

        lootBehavior.DoLoot();
        // After 0.5 s exactly one spawned object must exist and be active in the hierarchy.
        EngineLoop.Run(0.5f);

        Assert.Single(lootBehavior.SpawnedObj);
        Assert.True(lootBehavior.SpawnedObj[0].gameObject.activeInHierarchy);
    }
    #endregion

    #region Asserts
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void AFightZoomLogsAnErrorOnlyWhenItsHandlerIsMissing(bool linked, bool logged)
    {
        // Console.Error is swapped for a StringWriter to capture logged errors, and the finally
        // restores it even if setup throws.
        TextWriter console = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            FightZoom zoom = new GameObject("FightZoom").AddComponent<FightZoom>();
            // With a handler linked the first step must log nothing about it; with null the
            // message must appear.
            zoom.fightCameraEffectHandler = linked ? new GameObject("FightCameraEffects") : null;
            EngineLoop.Step();
        }
        finally
        {
            Console.SetError(console);
        }
        Assert.Equal(logged, errors.ToString().Contains("no fightCameraEffectHandler linked"));
    }
    #endregion
}
