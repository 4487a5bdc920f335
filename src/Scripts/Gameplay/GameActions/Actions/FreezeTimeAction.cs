/*
 * Freezes game time to 1% speed for a set duration, with all freeze state held in static fields so
 * every instance shares one running freeze. A new request during an active freeze replaces it only
 * if it would end later and the running freeze's cooldown has passed. Otherwise a freeze starts
 * when none has ever run, or when the cooldown has elapsed. The delayable's end callback restores
 * the time scale.
 */
using UnityEngine;

public class FreezeTimeAction : GameAction, IDelayable
{
    public class FreezeTimeOnHitData
    {
        public float duration;
        public float time;
        public float cooldown;
    }

    public float duration = 0.2f;
    public float cooldown = 0;

    public static FreezeTimeOnHitData lastFreeze = new FreezeTimeOnHitData();
    public static DelayableManager.DelayableData lastDelayable;
    public static string lastDelayableId;
    public static bool hadLastDelayable = false;

    public override void Action(MonoBehaviour actionCaller)
    {

        if (lastDelayable != null && hadLastDelayable)
        {
            // Example: a 0.2 s freeze started at t = 10 with no cooldown; a request at t = 10.1
            // would end at 10.3, after 10.2, so the running freeze is cancelled and restarted.
            if (Time.unscaledTime + duration > lastFreeze.time + lastFreeze.duration && Time.unscaledTime > lastFreeze.time + lastFreeze.cooldown)
            {
                TimeManager.ResetTimeScale();
                hadLastDelayable = false;
                DelayableManager.RemoveDelayable(lastDelayableId);
                StartFreeze();
            }
        }
        else if (lastDelayable == null || (lastDelayable != null && Time.unscaledTime > lastFreeze.time + lastFreeze.cooldown))
        {
            StartFreeze();
        }
    }

    void StartFreeze()
    {
        lastFreeze.time = Time.unscaledTime;
        lastFreeze.duration = duration;
        lastFreeze.cooldown = cooldown;
        TimeManager.SetTimeScale(0.01f);
        TimeManager.SetDelayTimeMaxReset(duration);
        // A random suffix gives each freeze its own id, so the running one can be removed by id
        // when it is replaced.
        lastDelayableId = "TimeFreeze" + Random.Range(float.MinValue, float.MaxValue);
        // Timing uses unscaled time, so the freeze still ends on schedule while the time scale is
        // 0.01.
        lastDelayable = DelayableManager.AddDelayable(this, duration, null, false, true, lastDelayableId);
        hadLastDelayable = true;
    }

    public void PerformActionAtEnd(object param, float totalTime)
    {
        TimeManager.ResetTimeScale();
        // Clearing the flag lets the next request take the cooldown branch instead of the
        // replacement branch.
        hadLastDelayable = false;
    }

    public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
    }

    void DebugDoAction()
    {
        Action((MonoBehaviour)null);
    }
}
