// Switches of the game's debug logs
public static class DebugParameters
{
    public static bool LogLoading = false;
}
