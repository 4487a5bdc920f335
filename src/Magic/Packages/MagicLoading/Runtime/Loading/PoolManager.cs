/*
 * Spawns instances of a MagicAsset's addressable prefab and reuses instances released for the same
 * asset. InstantiateAtPos first pops a live released instance; otherwise it loads the prefab
 * synchronously, instantiates it, attaches a PooledObject and runs its pre-pool steps once. Every
 * spawn, new or reused, then calls OnInstantiate on the instance's IPooled components. Release
 * calls OnRelease, deactivates the instance and pushes it onto its asset's stack in the shared
 * released dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // Spawns MagicAssets from their addressable prefab, keeps released instances and gives them again
    public static class PoolManager
    {
        /// <summary>
        /// Released instances by source asset, waiting to be handed out again.
        /// </summary>
        private static readonly Dictionary<MagicAsset, Stack<PooledObject>> released = new Dictionary<MagicAsset, Stack<PooledObject>>();

        public static (GameObject obj, PooledObject pooled) Instantiate(MagicAsset asset)
        {
            return InstantiateAtPos(asset, Vector3.zero, Quaternion.identity, null);
        }

        public static (GameObject obj, PooledObject pooled) Instantiate(MagicAsset asset, Transform parent)
        {
            // With a parent the instance starts at the parent's position, otherwise at the world
            // origin.
            return InstantiateAtPos(asset, parent ? parent.position : Vector3.zero, Quaternion.identity, parent);
        }

        public static (GameObject obj, PooledObject pooled) Instantiate(MagicAsset asset, Vector3 position, Transform parent = null)
        {
            return InstantiateAtPos(asset, position, Quaternion.identity, parent);
        }

        public static (GameObject obj, PooledObject pooled) InstantiateAtPos(MagicAsset asset, Vector3 position, Quaternion rotation = default, Transform parent = null)
        {
            // Callers get (null, null) here and must check the result.
            if (asset == null || !asset.RuntimeKeyIsValid())
            {
                return (null, null);
            }

            PooledObject pooled = null;
            if (released.TryGetValue(asset, out Stack<PooledObject> stack))
            {
                // A destroyed instance left in the stack tests false, so popping continues until a
                // live one is found or the stack is empty.
                while (stack.Count > 0 && !pooled)
                {
                    pooled = stack.Pop();
                }
            }

            if (pooled)
            {
                pooled.transform.SetParent(parent);
                pooled.transform.SetPositionAndRotation(position, rotation);
                // Cleared so a later Release is not refused as a double release.
                pooled.IsReleased = false;
                pooled.gameObject.SetActive(true);
            }
            else
            {
                // Either way WaitForCompletion blocks until the load ends: an existing handle is
                // reused, otherwise a load is started.
                GameObject prefab = asset.asset.IsValid()
                    ? asset.asset.OperationHandle.WaitForCompletion() as GameObject
                    : asset.asset.LoadAssetAsync<GameObject>().WaitForCompletion();
                if (!prefab)
                {
                    return (null, null);
                }
                GameObject instance = Object.Instantiate(prefab, position, rotation, parent);
                pooled = instance.GetComponent<PooledObject>();
                if (!pooled)
                {
                    pooled = instance.AddComponent<PooledObject>();
                    // Links the controller to the new PooledObject only if it has none yet.
                    MagicCustomController controller = instance.GetComponent<MagicCustomController>();
                    if (controller && controller.pooled == null)
                    {
                        controller.pooled = pooled;
                    }
                }
                // Without the asset, Release would destroy the instance instead of pooling it.
                pooled.asset = asset;
                // Made before it is handed out: each pre-pool step is run to its end
                foreach (IPooled item in instance.GetComponentsInChildren<IPooled>(true))
                {
                    // A null enumerator is skipped and yielded values are ignored, so waits inside
                    // a step do not delay it.
                    IEnumerator prePool = item.OnPrePool();
                    while (prePool != null && prePool.MoveNext())
                    {
                    }
                }
            }

            foreach (IPooled item in pooled.GetComponentsInChildren<IPooled>(true))
            {
                item.OnInstantiate();
            }
            return (pooled.gameObject, pooled);
        }

        public static void RefillPoolIfNeeded(MagicAsset asset)
        {
            if (!released.TryGetValue(asset, out Stack<PooledObject> stack) || stack.Count == 0)
            {
                // Spawns one instance and releases it at once, leaving one ready instance; if
                // spawning fails, Release gets null and does nothing.
                Release(InstantiateAtPos(asset, Vector3.zero).Item2);
            }
        }

        public static void Release(GameObject instance, bool recursive = false, bool keepExpiry = false)
        {
            if (instance)
            {
                Release(instance.GetComponent<PooledObject>(), recursive, keepExpiry);
            }
        }

        public static void Release(PooledObject pooled, bool recursive = false, bool keepExpiry = false)
        {
            // Without this guard a second release would push the same instance twice, and two
            // callers could get it.
            if (!pooled || pooled.IsReleased)
            {
                return;
            }

            if (recursive)
            {
                // Nested pooled objects are released first, each with its own callbacks.
                foreach (PooledObject child in pooled.GetComponentsInChildren<PooledObject>(true))
                {
                    if (child != pooled)
                    {
                        Release(child, true, keepExpiry);
                    }
                }
            }

            foreach (IPooled item in pooled.GetComponentsInChildren<IPooled>(true))
            {
                // Skips IPooled components of a nested pooled object, which were told during its
                // own release.
                if (recursive && ((Component)item).GetComponentInParent<PooledObject>(true) != pooled)
                {
                    continue;
                }
                item.OnRelease();
            }

            pooled.IsReleased = true;
            pooled.onRelease?.Invoke(pooled);
            pooled.gameObject.SetActive(false);
            // An instance with no source asset cannot be pooled, so it is destroyed.
            if (pooled.asset == null)
            {
                Object.Destroy(pooled.gameObject);
                return;
            }
            if (!released.TryGetValue(pooled.asset, out Stack<PooledObject> stack))
            {
                stack = new Stack<PooledObject>();
                released[pooled.asset] = stack;
            }
            stack.Push(pooled);
        }
    }
}
