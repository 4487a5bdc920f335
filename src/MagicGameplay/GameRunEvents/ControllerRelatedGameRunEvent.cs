/*
 * Abstract base for events that involve a giver controller and a receiver controller. It stores
 * each side's type string and tag list, plus a source object that filters such as
 * CheckControllerParams and CheckOriginAsStatus read. The tag lists are kept as the references
 * passed in.
 */
using System.Collections.Generic;

namespace Magic.Gameplay.GameRunEvents
{
    public abstract class ControllerRelatedGameRunEvent : GameRunEvent
    {
        public object source;

        public string giverType;
        public List<string> giverTags;

        public string receiverType;
        public List<string> receiverTags;
        
        protected ControllerRelatedGameRunEvent(int eventValue, string giverType, List<string> giverTags, string receiverType, List<string> receiverTags, object source) : base(eventValue)
        {
            this.source = source;
            this.giverType = giverType;
            this.giverTags = giverTags;
            this.receiverType = receiverType;
            this.receiverTags = receiverTags;
        }
    }
}
