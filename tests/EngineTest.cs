using System;
using UnityEngine;
using Xunit;

// Each test starts from an empty scene of the stand-in engine
[Collection("Engine")]
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        // Reset before and after, so no test sees another's objects or static state.
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
    }
}
