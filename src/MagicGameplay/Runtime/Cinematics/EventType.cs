// Events of the game's flow sent through the EventManager
public enum EventType
{
    OnStartCinematic,
    OnFinishCinematic,
    OnEndCinematic,
    OnLoadLevelEnd,
    OnPause
}
