// Stand-in for UnityEngine's Time (Unity engine, not rebuilt).
namespace UnityEngine
{
    public static class Time
    {
        internal static double frameTime, fixedTimeValue, unscaledTimeValue;
        internal static float frameDelta, unscaledDelta;
        internal static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }

        internal static double timeAsDouble => inFixedStep ? fixedTimeValue : frameTime;
        public static float time => (float)timeAsDouble;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        /// <summary>
        /// The raw frame delta is given here with no smoothing, whereas Unity averages it over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime => frameDelta;
        public static float fixedTime => (float)fixedTimeValue;
        public static float unscaledTime => (float)unscaledTimeValue;
        public static float unscaledDeltaTime => inFixedStep ? fixedUnscaledDeltaTime : unscaledDelta;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static float realtimeSinceStartup => (float)unscaledTimeValue;

        internal static void ResetState()
        {
            frameTime = fixedTimeValue = unscaledTimeValue = 0d;
            frameDelta = unscaledDelta = 0f;
            inFixedStep = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
