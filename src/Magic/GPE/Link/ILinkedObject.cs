namespace Magic.GPE.Link
{
    // An object of the level linked to others, to which it sends its events
    public interface ILinkedObject
    {
        MagicEvent SendEvent();
        void ReceiveEvent(MagicEvent magicEvent);
        void Connect(ILinkedObject receiverLinkedObject);
        void UseEvent();
    }
}
