using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // Marks an instance made by the PoolManager, with the asset it came from
    public class PooledObject : MonoBehaviour, MagicInstantiationManager.IInstantiationRequest
    {
        public MagicAsset asset;

        public bool IsReleased { get; set; }

        // Told when the instance goes back to the pool
        public Action<PooledObject> onRelease;

        private List<MonoBehaviour> allDynamicRef;

        // The components of the instance that take their ID from the spawner that spawns it
        public List<MonoBehaviour> AllDynamicRef
        {
            get
            {
                if (allDynamicRef == null)
                {
                    allDynamicRef = new List<MonoBehaviour>();
                    foreach (IDynamicReferenceHolder holder in GetComponentsInChildren<IDynamicReferenceHolder>(true))
                    {
                        allDynamicRef.Add(holder as MonoBehaviour);
                    }
                }
                return allDynamicRef;
            }
        }
    }
}
