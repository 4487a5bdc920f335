// Stand-in for UnityEngine.AddressableAssets (Unity's Addressables package, not rebuilt): assets are found among those registered in code, loads complete at once.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        // Outside Unity's names: what the build's catalog would hold, registered in code; a null asset removes the key.
        public static void Register(object key, Object asset)
        {
            if (asset == null)
            {
                assets.Remove(key);
            }
            else
            {
                assets[key] = asset;
            }
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            // Here the handle is finished on return and succeeds only for a key registered with a
            // matching type; Addressables loads asynchronously from the build's catalog.
            bool found = key != null && assets.TryGetValue(key, out Object asset) && asset is TObject;
            return new AsyncOperationHandle<TObject>(found ? (TObject)(object)assets[key] : default, found);
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        string m_AssetGUID = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
        public Object Asset { get; private set; }
        public AsyncOperationHandle OperationHandle { get; private set; }

        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public bool IsValid() => Asset != null;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            Asset = handle.Result as Object;
            OperationHandle = new AsyncOperationHandle(handle.Result, handle.IsValid());
            return handle;
        }

        /// <summary>
        /// This stub only forgets the asset and handle; Addressables also releases the loaded
        /// asset.
        /// </summary>
        public virtual void ReleaseAsset()
        {
            Asset = null;
            OperationHandle = default;
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid)
        {
        }
    }
}
