namespace Magic.Chronometry
{
    // Timing helpers imported by the camera scripts
    public static class ChronoCaller
    {
    }
}
