// Messages of the EventManager that the game's systems listen to
public enum EventListener
{
    ResetListenerTimeScale = 100
}

/// <summary>
/// Holds no members; the nested enum is reached as EventList.VoidEvent.
/// </summary>
public static class EventList
{
    public enum VoidEvent
    {
        OnQuitCurrentMap = 200
    }
}
