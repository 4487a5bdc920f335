/*
 * Measures elapsed time against a total, read from Time.time or, if Init asks for it, from
 * Time.fixedTime. Init fills a new timer or the one passed in, and starts it unless startNow is
 * false. ResetTimer starts the timer and StopTimer stops it. While the timer is stopped, the
 * elapsed time reads 0 and IsElapsed reads false.
 */
using UnityEngine;

namespace Magic.Helpers
{
    // A countdown measured on the game time (or the fixed time)
    public class MagicTimer
    {
        private float totalTime;
        private float startTime;
        private bool started;
        private bool useFixedTime;

        private float Now => useFixedTime ? Time.fixedTime : Time.time;

        public static MagicTimer Init(MonoBehaviour owner, float totalTime, bool startNow = true, MagicTimer timer = null, bool useFixedTime = false)
        {
            if (timer == null)
            {
                timer = new MagicTimer();
            }
            timer.totalTime = totalTime;
            timer.useFixedTime = useFixedTime;
            timer.started = false;
            if (startNow)
            {
                timer.ResetTimer();
            }
            return timer;
        }

        public void ResetTimer()
        {
            started = true;
            startTime = Now;
        }

        public void ResetTimer(float newTotalTime)
        {
            totalTime = newTotalTime;
            ResetTimer();
        }

        /// <summary>
        /// Moves the start to now without touching started, so a stopped timer stays stopped and
        /// still reads 0.
        /// </summary>
        public void ResetElapsedTime()
        {
            startTime = Now;
        }

        public void StopTimer()
        {
            started = false;
        }

        public bool IsTimerStarted()
        {
            return started;
        }

        public float GetElapsedTime()
        {
            return started ? Now - startTime : 0f;
        }

        public float GetTotaltime()
        {
            return totalTime;
        }

        public bool IsElapsed()
        {
            // With totalTime 2 and a start at 10, Now 12 gives 2 >= 2, so the timer counts as
            // elapsed.
            return started && GetElapsedTime() >= totalTime;
        }
    }
}
