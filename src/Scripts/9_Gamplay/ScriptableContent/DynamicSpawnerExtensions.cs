using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public static class DynamicSpawnerExtensions
{
    // Takes the spawner's asset of this index from its pool at the position and tells the spawner
    public static (GameObject, PooledObject) Spawn(this IDynamicSpawner spawner, int index, Vector3 position)
    {
        (GameObject instance, PooledObject pooled) = PoolManager.InstantiateAtPos(spawner.ToSpawn[index], position, Quaternion.identity);
        if (instance)
        {
            spawner.OnSpawned(instance, pooled, index);
        }
        return (instance, pooled);
    }
}
