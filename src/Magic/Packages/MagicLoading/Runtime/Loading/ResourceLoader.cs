using System.Collections.Generic;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // Loads the assets that the scene will spawn before it spawns them, and fills their pool when asked
    public class ResourceLoader : SingletonNoEdit<ResourceLoader>
    {
        /// <summary>
        /// These assets were asked to be prepooled but were not yet loaded. Update retries them
        /// every frame.
        /// </summary>
        private readonly List<MagicAsset> _pendingPrepool = new List<MagicAsset>();

        public override void Awake()
        {
            base.Awake();
            // Both flags are cleared here, so a new scene waits for its own Start and its own
            // loading.
            LoadSchedulerNotifier.StartupDone = false;
            LoadSchedulerNotifier.PrepoolingDone = false;
        }

        // The scene's objects have woken and asked for their assets: startup is done
        private void Start()
        {
            LoadSchedulerNotifier.StartupDone = true;
        }

        // Their assets loaded and pooled as asked: prepooling is done
        private void Update()
        {
            // The loop runs backwards so that RemoveAt does not skip the next entry.
            for (int i = _pendingPrepool.Count - 1; i >= 0; i--)
            {
                if (ResourceManager.IsAssetReadyToSpawn(_pendingPrepool[i]))
                {
                    PoolManager.RefillPoolIfNeeded(_pendingPrepool[i]);
                    _pendingPrepool.RemoveAt(i);
                }
            }
            // This is set only once, after Start, when nothing is loading any more.
            if (LoadSchedulerNotifier.StartupDone && !LoadSchedulerNotifier.PrepoolingDone && IsReadyForPrepool())
            {
                LoadSchedulerNotifier.PrepoolingDone = true;
            }
        }

        public void LoadSingle(MagicAsset asset, bool prepool = false)
        {
            ResourceManager.Load(asset);
            // An asset that is already loaded fills its pool now. Otherwise it waits in the
            // pending list.
            if (prepool && ResourceManager.IsAssetReadyToSpawn(asset))
            {
                PoolManager.RefillPoolIfNeeded(asset);
            }
            else if (prepool)
            {
                _pendingPrepool.Add(asset);
            }
        }

        public void LoadMany(List<MagicAsset> assets, bool prepool = false)
        {
            if (assets == null)
            {
                return;
            }
            for (int i = 0; i < assets.Count; i++)
            {
                LoadSingle(assets[i], prepool);
            }
        }

        public bool IsReadyForPrepool()
        {
            return !ResourceManager.IsLoading();
        }
    }
}
