// The kind of game being played: online or local, versus or not
public static class GameState
{
    public static bool isOnline;
    public static bool isVersusMode;

    // Players of a versus mode spawn apart and fight each other
    public static bool CurrentGameModeImplyPvpSpawning()
    {
        return isVersusMode;
    }
}
