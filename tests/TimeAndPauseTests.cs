using Magic.Helpers;
using UnityEngine;
using Xunit;

public class TimeAndPauseTests : EngineTest
{
    [Fact]
    public void RunAfterCallsTheActionOnceItsDelayIsOver()
    {
        int calls = 0;
        MagicUtility.RunAfter(() => calls++, 0.5f);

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
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.True(done);
    }
}
