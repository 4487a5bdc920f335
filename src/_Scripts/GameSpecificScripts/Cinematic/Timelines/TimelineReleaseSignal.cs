using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Releases the linked object to the pool on a timeline signal.
/// </summary>
public class TimelineReleaseSignal : MonoBehaviour, INeedLinkFromSpawner
{
    public GameObject toRelease;

    public void Link(GameObject target)
    {
        toRelease = target;
    }

    /// <summary>
    /// Returns whatever Link last stored to the pool.
    /// </summary>
    public void Release()
    {
        PoolManager.Release(toRelease);
    }
}
