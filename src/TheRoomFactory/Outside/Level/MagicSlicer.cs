// Work spread over frames: boost mode is on while no player plays (loading), when the work need not be spread
public static class MagicSlicer
{
    /// <summary>
    /// One static flag shared by every caller; setting it raises no event.
    /// </summary>
    public static bool BoostMode { get; set; }

    // Yielded by a step that has nothing to wait for
    public static readonly object ReturnInstant = new object();
}
