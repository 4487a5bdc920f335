/*
 * Event describing one hit: the damage dealt and the weapon flag, on top of the giver and receiver
 * types and tags and the source object stored by the base event.
 */
using MagicLibrary;
using System.Collections.Generic;

namespace Magic.Gameplay.GameRunEvents
{
    public class InflictedDamageGameRunEvent : ControllerRelatedGameRunEvent
    {
        /// <summary>
        /// A float, which the damage filter compares against an int limit.
        /// </summary>
        public float damages;
        public Flag usedWeapon;

        public InflictedDamageGameRunEvent(int value, float damage, 
                                           string giverType, List<string> giverTags,
                                           string receiverType, List<string> receiverTags,
                                           Flag usedWeapon,
                                           object source) : base( value, giverType, giverTags, 
                                                                  receiverType, receiverTags,
                                                                  source)
        {
            damages = damage;
            this.usedWeapon = usedWeapon;
        }
    }
}
