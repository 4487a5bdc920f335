using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // Marks an instance made by the PoolManager, with the asset it came from
    public class PooledObject : MonoBehaviour
    {
        public MagicAsset asset;

        public bool IsReleased { get; set; }
    }
}
