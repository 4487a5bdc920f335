/*
 * Tests the pool behind MagicAsset spawning. A registered asset is instantiated at a position,
 * deactivated on release, and the same object is reused for the next spawn. Releasing all
 * controllers returns every spawned one, and an asset with no prefab behind it spawns nothing.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

public class PoolTests : EngineTest
{
    public PoolTests()
    {
        // xUnit makes a new instance for every test, so the managers are set up again before each
        // one.
        Room.Managers();
    }

    private static MagicAsset EnemyAsset()
    {
        Room.Camera();
        MagicCustomController prefab = Room.Controller("Bat", "None");
        prefab.pooled = prefab.gameObject.AddComponent<PooledObject>();
        // The pooled bat is registered under one guid, and the MagicAsset returned carries only
        // that guid.
        Addressables.Register("bat-guid", Room.Prefab(prefab.gameObject));
        return new MagicAsset("bat-guid");
    }

    [Fact]
    public void AnAssetSpawnsIsReleasedAndIsSpawnedAgainFromThePool()
    {
        MagicAsset asset = EnemyAsset();

        (GameObject first, PooledObject pooled) = PoolManager.InstantiateAtPos(asset, new Vector3(2f, 3f, 0f), Quaternion.identity);
        Assert.True(first.activeInHierarchy);
        Assert.Equal(new Vector3(2f, 3f, 0f), first.transform.position);
        Assert.Equal(asset, pooled.asset);

        // Release deactivates the object rather than destroying it. The next spawn of the same
        // asset hands back that object, active again at the new position.
        PoolManager.Release(pooled);
        Assert.False(first.activeSelf);

        (GameObject second, _) = PoolManager.InstantiateAtPos(asset, new Vector3(-1f, 0f, 0f), Quaternion.identity);
        Assert.Same(first, second);
        Assert.True(second.activeInHierarchy);
        Assert.Equal(new Vector3(-1f, 0f, 0f), second.transform.position);
    }

    [Fact]
    public void ReleasingAllControllersPutsThemBackInThePool()
    {
        MagicAsset asset = EnemyAsset();
        GameObject first = PoolManager.InstantiateAtPos(asset, Vector3.zero).Item1;
        GameObject second = PoolManager.InstantiateAtPos(asset, Vector3.one).Item1;
        // The first object is still out when the second is asked for, so the pool builds a
        // different one.
        Assert.NotSame(first, second);

        MagicCustomController.ReleaseAllControllers();

        Assert.False(first.activeSelf);
        Assert.False(second.activeSelf);
        Assert.Contains(PoolManager.InstantiateAtPos(asset, Vector3.zero).Item1, new[] { first, second });
    }

    [Fact]
    public void AnAssetWithoutAPrefabSpawnsNothing()
    {
        EnemyAsset();

        // Neither an unregistered guid nor a default MagicAsset finds a prefab, and the spawn
        // returns a null object without throwing.
        Assert.Null(PoolManager.InstantiateAtPos(new MagicAsset("missing"), Vector3.zero).Item1);
        Assert.Null(PoolManager.InstantiateAtPos(new MagicAsset(), Vector3.zero).Item1);
    }
}
