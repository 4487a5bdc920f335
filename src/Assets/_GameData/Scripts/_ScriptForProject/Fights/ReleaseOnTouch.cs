/*
 * Returns this pooled object to the pool when its colliding enumerator reports a touch, but only
 * after a short grace period from when it was enabled. Enabling subscribes one of two handlers,
 * chosen by `trigger`: one for trigger-style touches, one for physical collisions. Disabling
 * unsubscribes the same one. Each handler unsubscribes itself before releasing, so later touches
 * do not reach it again.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class ReleaseOnTouch : MagicBehavior, IOnEnable, IOnDisable
{
    public CollidingEnumerator collidingEnumerator;
    private float timeEnabled;
    public float timeBeforeCanRelease = 0.1f;
    public bool trigger = true;
    public void OnDisableBehavior()
    {
        if(!trigger)
        {
            collidingEnumerator.StartCollisionEvent -= DoRelease;
        }
        else
            collidingEnumerator.StartCollidingEvent -= DoRelease;
    }

    public void OnEnableBehavior()
    {
        // Recorded on every enable, so the grace period restarts each time the pooled object is
        // reused.
        timeEnabled = Time.time;
        if (!trigger)
        {
            collidingEnumerator.StartCollisionEvent += DoRelease;
        }
        else
            collidingEnumerator.StartCollidingEvent += DoRelease;
    }

    private void DoRelease(Collision2D col)
    {
        // The comparison is strict. Enabled at 5.0 with the default 0.1, a touch at 5.05 is
        // ignored and the handler stays subscribed for a later touch.
        if (timeEnabled + timeBeforeCanRelease < Time.time)
        {
            collidingEnumerator.StartCollisionEvent -= DoRelease;
            PoolManager.Release(controller.pooled, false, true);
        }
    }
    private void DoRelease(GameObject obj, Collider2D col)
    {
        if (timeEnabled + timeBeforeCanRelease < Time.time)
        {
            collidingEnumerator.StartCollidingEvent -= DoRelease;
            PoolManager.Release(controller.pooled, false, true);
        }
    }

    protected override void LinkAllDependencies()
    {
        if (collidingEnumerator == null)
        {
            // With none assigned, the first enumerator on this object or its children is used.
            collidingEnumerator = GetComponentInChildren<CollidingEnumerator>();
        }
    }
}
