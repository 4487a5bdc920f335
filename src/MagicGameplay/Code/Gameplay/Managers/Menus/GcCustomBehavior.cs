using System.Runtime;

// Keeps the garbage collector quiet while playing, and lets it run in menus
public static class GcCustomBehavior
{
    public static void EnableGC()
    {
        GCSettings.LatencyMode = GCLatencyMode.Interactive;
    }

    public static void DisableGC()
    {
        GCSettings.LatencyMode = GCLatencyMode.SustainedLowLatency;
    }
}
