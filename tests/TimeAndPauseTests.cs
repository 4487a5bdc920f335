/*
 * Checks the delayed-call helpers and the time-scale managers by running the engine loop forward
 * in chunks of time and then asserting on call counts and `Time.timeScale`. The constructor builds
 * the managers and a camera for every test. The tests that need a `TimeManager` create one and
 * step a frame before they use its static calls.
 */
using Magic.Helpers;
using UnityEngine;
using Xunit;

public class TimeAndPauseTests : EngineTest
{
    public TimeAndPauseTests()
    {
        Room.Managers();
        Room.Camera();
    }

    [Fact]
    public void RunAfterCallsTheActionOnceItsDelayIsOver()
    {
        int calls = 0;
        MagicUtility.RunAfter(() => calls++, 0.5f);

        // 0.4 s is still short of the 0.5 s delay, so nothing has run yet. The next 0.2 s brings
        // the total to 0.6 s and crosses the delay. The extra second checks that the action runs
        // only once.
        EngineLoop.Run(0.4f);
        Assert.Equal(0, calls);
        EngineLoop.Run(0.2f);
        Assert.Equal(1, calls);
        EngineLoop.Run(1f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void RunNextFrameWaitsForTheNextFrame()
    {
        bool done = false;
        MagicUtility.RunNextFrame(() => done = true);

        Assert.False(done);
        // The flag is read only after two steps, so this shows the action has run by then, not
        // which of the two steps ran it.
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.True(done);
    }

    [Fact]
    public void SlowMotionLastsItsDurationInRealTime()
    {
        new GameObject("TimeManager").AddComponent<TimeManager>();
        EngineLoop.Step();

        TimeManager.SlowMotion(0.25f, 1f);
        Assert.Equal(0.25f, Time.timeScale);

        // After 0.8 s the 1 s slow motion still holds. After 0.4 s more (1.2 s in all) the scale
        // is back to 1.
        EngineLoop.Run(0.8f);
        Assert.Equal(0.25f, Time.timeScale);
        EngineLoop.Run(0.4f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void StoppingSlowMotionGivesBackNormalTime()
    {
        new GameObject("TimeManager").AddComponent<TimeManager>();
        EngineLoop.Step();
        TimeManager.SlowMotion(0.5f, 10f);

        TimeManager.StopSlowMotion();

        Assert.Equal(1f, Time.timeScale);
        EngineLoop.Run(0.5f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PauseStopsTimeAndResumeGivesItBack()
    {
        new GameObject("TimeManager").AddComponent<TimeManager>();
        PauseManager pause = new GameObject("PauseManager").AddComponent<PauseManager>();
        // A paused scale of 0 makes the pause visible as `Time.timeScale == 0`.
        pause.pausedTimeScale = 0f;
        EngineLoop.Step();
        // 0.8 is the scale that resuming has to restore, so it is set before the pause.
        TimeManager.SetTimeScale(0.8f);

        PauseManager.PauseGame();
        EngineLoop.Run(0.2f);
        Assert.True(PauseManager.IsPaused);
        Assert.True(PauseManager.IsTimePaused);
        Assert.Equal(0f, Time.timeScale);

        PauseManager.ResumeGame();
        Assert.False(PauseManager.IsPaused);
        Assert.Equal(0.8f, Time.timeScale);
    }
}
