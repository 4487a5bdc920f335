/*
 * Starts one addressable load per asset, keyed by MagicAsset GUID equality. It reports whether any
 * load is still running and whether a given asset finished loading successfully.
 */
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // The assets loaded through their addressable reference, by MagicAsset
    public static class ResourceManager
    {
        private static readonly Dictionary<MagicAsset, AsyncOperationHandle<UnityEngine.Object>> loaded = new Dictionary<MagicAsset, AsyncOperationHandle<UnityEngine.Object>>();

        public static void Load(MagicAsset asset)
        {
            // Null assets, invalid keys and assets already requested are skipped, so calling Load
            // again starts nothing.
            if (asset != null && asset.RuntimeKeyIsValid() && !loaded.ContainsKey(asset))
            {
                loaded[asset] = asset.asset.LoadAssetAsync<UnityEngine.Object>();
            }
        }

        public static bool IsLoading()
        {
            // An empty dictionary reports that nothing is loading.
            foreach (AsyncOperationHandle<UnityEngine.Object> handle in loaded.Values)
            {
                if (!handle.IsDone)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsAssetReadyToSpawn(MagicAsset asset)
        {
            // A failed load is done but is not ready.
            return asset != null && loaded.TryGetValue(asset, out AsyncOperationHandle<UnityEngine.Object> handle)
                && handle.IsDone && handle.Status == AsyncOperationStatus.Succeeded;
        }
    }
}
