// Loading events sent through the EventManager by their number
public enum EventTypes
{
    SceneLoaded = 5
}
