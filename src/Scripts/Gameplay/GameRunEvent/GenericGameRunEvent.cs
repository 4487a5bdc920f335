/*
 * Event carrying an integer generic id on top of the base value; the listener master and generic
 * filters track this id.
 */
namespace Magic.Gameplay.GameRunEvents
{
    public class GenericGameRunEvent : GameRunEvent
    {
        public int genericEvent;

        public GenericGameRunEvent(int value, int genericEvent) : base(value)
        {
            this.genericEvent = genericEvent;
        }
    }
}
