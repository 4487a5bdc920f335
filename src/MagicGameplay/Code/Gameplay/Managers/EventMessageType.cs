// Keys of the messages sent through the EventManager about the players' hardware
public enum EventMessageType
{
    UNCHOOSE_CHARACTER,
    CHARACTER_UNSPAWN,
}
