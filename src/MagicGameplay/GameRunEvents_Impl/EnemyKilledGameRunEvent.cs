/*
 * Kill event that stores the killed enemy as the receiver and the killer as the giver, along with
 * the weapon flag passed in.
 */
using System.Collections.Generic;

namespace Magic.Gameplay.GameRunEvents
{
    public class EnemyKilledGameRunEvent : ControllerRelatedGameRunEvent
    {
        public Flag killedByWeaponFlag;
        
        public EnemyKilledGameRunEvent(int value, string enemyType, List<string> enemyTags, Flag killedBy, string killerType, List<string> killerTags, object source) : base(value, killerType, killerTags, enemyType, enemyTags, source)
        {
            this.killedByWeaponFlag = killedBy;
        }
    }
}
