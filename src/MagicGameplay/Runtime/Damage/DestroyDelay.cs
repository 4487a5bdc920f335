/*
 * Returns an object to the pool after a delay. OnEnable resets the timer and fills in missing
 * targets. Update adds scaled or unscaled frame time until it reaches delay, or releases early
 * when destroyOnPause is set and time is paused. Release runs the configured game actions, then
 * hands the pooled component, or the root object when there is none, to PoolManager.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class DestroyDelay : MonoBehaviour
{
    public float delay;
    public GameObject root;
    public PooledObject toRelease;
    /// <summary>
    /// True counts Time.unscaledDeltaTime, so the countdown keeps running while time scale is zero.
    /// </summary>
    public bool useRealtime = false;
    public bool destroyOnPause= false;
    public GameAction[] toDoOnRelease;
    private float time;
    /// <summary>
    /// Runs on every enable, so a pooled object reused later gets its countdown restarted from
    /// zero.
    /// </summary>
    void OnEnable()
    {
        if (root == null)
        {
            // Defaults to the hierarchy root, so the whole object tree is released, not just this
            // child.
            root = transform.root.gameObject;
        }

        if (toRelease == null)
        {
            toRelease = root.gameObject.GetComponent<PooledObject>();
        }

        time = 0;
    }

    private void Update()
    {
        // The pause check comes first, so a paused game releases the object even before delay has
        // passed.
        if(destroyOnPause && PauseManager.IsTimePaused)
        {
            Release();
        }
        else if (time < delay)
        {
            // With delay 0 the first Update already releases; with delay 2 and 60 frames per
            // second, release happens about 120 frames after enable.
            time += useRealtime ? Time.unscaledDeltaTime : Time.deltaTime;
        }
        else
        {
            Release();
        }
    }

    private void Release()
    {
        if (toDoOnRelease != null)
        {
            for (int i = 0; i < toDoOnRelease.Length; i++)
            {
                if (toDoOnRelease[i])
                {
                    toDoOnRelease[i].Action(this);
                }
            }
        }

        if (toRelease)
        {
            PoolManager.Release(toRelease);
        }
        else
        {
            PoolManager.Release(root);
        }
    }
}
