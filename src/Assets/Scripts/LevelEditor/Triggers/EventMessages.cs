// Keys of the messages sent through the EventManager
public static class EventMessages
{
    public const string CAMERA_INITIALIZED = "CAMERA_INITIALIZED";
    public const string IS_REQUESTING_CONNECT_TO_NETWORK = "IS_REQUESTING_CONNECT_TO_NETWORK";
}
