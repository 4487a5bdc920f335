using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

// Objects of a room that get their spawn ID from the room layout
public interface IDynamicSpawner
{
    List<MagicAsset> ToSpawn { get; }
    void OnSpawned(GameObject instance, PooledObject pooledComponent, int index);
}

public interface IDynamicReferenceHolder
{
    void SetIDAndRefresh(int newID);
}

public interface ICategoryAccessor
{
    int GetCategory();
}
