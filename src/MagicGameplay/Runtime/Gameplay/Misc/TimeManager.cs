/*
 * Controls the global Unity time scale: timed slow motion, pause overrides and a deferred reset,
 * and it feeds unscaled time to shaders. SlowMotion writes the ratio into the shared slowMoData
 * and registers this object with DelayableManager under a random id. PerformActionAtEnd clears
 * that state and restores the scale. Update forces the paused scale each frame when paused offline
 * and fires any pending reset scheduled by SetDelayTimeMaxReset. ResetTimeScale, from OnEnable,
 * the event listener or elsewhere, returns to the slow-motion ratio while slow motion is active,
 * otherwise to 1.
 */
using System.Threading;
using FMODUnity;
using Magic.Helpers;
using UnityEngine;

public class TimeManager : SingletonMagic<TimeManager>, IDelayable
{
	[System.Serializable]
	public class SlowMoData
    {
        /// <summary>
        /// Read by ResetTimeScale to choose between slowMoRatio and a normal scale of 1.
        /// </summary>
        public bool inSlowMo = false;
		public float duration = 0;
		public float slowMoRatio = 1f;
    }

	SlowMoData slowMoData = new SlowMoData();

    DelayableManager.DelayableData delayedSlowMo = null;

	/// <summary>
	/// Unscaled-time deadline for a pending reset; 0 means none is pending.
	/// </summary>
	static float MaximumTimeResetTimeScale { get; set; } = 0;

	string lastSlowMoId;

	#region Unity handlings
	public void OnEnable()
    {
		EventManager.AddListener(EventListener.ResetListenerTimeScale, ResetTimeScale);
		// Cached here so UpdateShaderUnscaledTime can use the id from the first Update.
		unscaledTimeShaderPropertyID = UnityEngine.Shader.PropertyToID("_UnscaledTime");
		ResetTimeScale();
    }

	public void OnDisable()
	{
		EventManager.RemoveListener(EventListener.ResetListenerTimeScale, ResetTimeScale);
	}
	#endregion

	public static float CurrentTimeScale
    {
        get { return Time.timeScale; }
    }
	public static float SpecialDeltaTime
    {
        get{ return Time.smoothDeltaTime;}
    }
	
    public static void SlowMotion(float speed, float duration)
	{
		if(singleton != null)
		{
            // Ends any running slow motion first, so only one delayable is tracked at a time.
            StopSlowMotion();
            singleton.slowMoData.duration = duration;
            singleton.slowMoData.slowMoRatio = speed;
            singleton.slowMoData.inSlowMo = true;
            SetTimeScale(speed);
            // The random suffix gives each run its own id, so StopSlowMotion ends the current
            // delayable by that id.
            singleton.lastSlowMoId = "SlowMo " + UnityEngine.Random.Range(float.MinValue, float.MaxValue);

            // The slowMoData instance is handed over as the delayable parameter.
            singleton.delayedSlowMo = DelayableManager.AddDelayable(singleton, duration, singleton.slowMoData, true, true, singleton.lastSlowMoId);
        }
	}

	public static void StopSlowMotion()
	{
		if(singleton != null)
		{
            if(singleton.delayedSlowMo != null)
            {
                // Only the delayable is ended here; inSlowMo is cleared below, but the time scale
                // is not changed.
                DelayableManager.EndThis(singleton.lastSlowMoId);
            }
            SlowMoData slowMoData = singleton.slowMoData;
            slowMoData.inSlowMo = false;
		}
	}

    const int oneFrameTime = 16; //time in miliseconds. 16.7 = 60 fps

    public static void SetTimeScale(float newTimeScale)
    {
        // Keeps the scale in the 0 to 2 range; for example, 3 becomes 2 and -1 becomes 0.
        Time.timeScale = Mathf.Clamp(newTimeScale, 0, 2);
    }

    public static void ResetTimeScale(object obj = null)
    {
        if (singleton.slowMoData.inSlowMo)
            Time.timeScale = singleton.slowMoData.slowMoRatio;
        else
            Time.timeScale = 1;
    }

    private void Update()
    {
        CheckNormalTimeScale();
        UpdateShaderUnscaledTime();
    }

    private void CheckNormalTimeScale()
    {
        // Sampled before the overrides below, so SleepOneFrame sees the scale as it stood at the
        // start of this frame's check.
        lastTimeScale= CurrentTimeScale;
        if(PauseManager.IsPaused && !GameState.isOnline)
        {
            // The early return also keeps a pending deferred reset from firing while paused.
            SetTimeScale(SingletonNoEdit<PauseManager>.singleton.pausedTimeScale);
            return;
        }

        //this is because of a problem with air dodge
        if(MaximumTimeResetTimeScale != 0 && MaximumTimeResetTimeScale < Time.unscaledTime)
        {
            // Cleared before the reset so the reset runs only once per deadline.
            MaximumTimeResetTimeScale = 0;
            TimeManager.ResetTimeScale();
        }
        
    }

    public static void SetDelayTimeMaxReset(float delay)
    {
        // Uses unscaled time, so the deadline passes even at time scale 0; for example, a delay of
        // 0.5 at unscaled time 10 resets on the first Update after 10.5.
        MaximumTimeResetTimeScale = Time.unscaledTime + delay;
    }

    int unscaledTimeShaderPropertyID;

    private void UpdateShaderUnscaledTime()
    {
        UnityEngine.Shader.SetGlobalFloat(unscaledTimeShaderPropertyID, Time.unscaledTime);
    }

	/// <summary>
	/// IDelayable end hook for the delayable registered in SlowMotion: leaves slow motion, restores
	/// the normal scale and clears the id and handle.
	/// </summary>
	public void PerformActionAtEnd(object param, float totalTime)
    {
        slowMoData.inSlowMo = false;
        ResetTimeScale();
        singleton.delayedSlowMo = null;
        singleton.lastSlowMoId = "";
    }

	public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
    }
    float lastTimeScale;

    //permit to go forward totally in frames
    //followTimeScale will wait while the time scale is 0 or below
    public static void SleepOneFrame(bool followTimeScale = false)
    {
        // Blocks the calling thread for one frame length, in oneFrameTime milliseconds.
        Thread.Sleep(oneFrameTime);

        // Keeps sleeping in frame steps while the last scale sampled by CheckNormalTimeScale is 0
        // or below.
        while(followTimeScale && singletonNoGet.lastTimeScale <= 0)
        {
            Thread.Sleep(oneFrameTime);
        }
    }
}
