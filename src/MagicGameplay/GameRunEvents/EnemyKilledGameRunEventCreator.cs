/*
 * Builds an EnemyKilledGameRunEvent through HealthRelatedGameRunEventCreator.FillParams, reading
 * the caller's ClassicHealthManager. The killer is resolved from the health manager's last damage
 * giver, the wanted value is fixed at 0, and the event keeps the eventValue argument.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class EnemyKilledGameRunEventCreator : HealthRelatedGameRunEventCreator
    {
        public override GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour receiver, MonoBehaviour giver)
        {
            int wantedValue = default;
            string receiverType = default;
            string giverType = default;
            System.Collections.Generic.List<string> receiverTags = default;
            System.Collections.Generic.List<string> giverTags = default;
            Flag fromWeapon = default;
            object source = default;

            FillParams(ref receiverType, ref receiverTags, ref giverType, ref giverTags, ref wantedValue, ref fromWeapon, ref source, receiver);

            // The argument order puts the enemy's data first, then the weapon flag, then the
            // killer's data. The constructor maps these back to the receiver and giver fields.
            return new EnemyKilledGameRunEvent(eventValue, receiverType, receiverTags, fromWeapon, giverType, giverTags, source);
        }

        protected override int GetWantedValue(ClassicHealthManager healthManager)
        {
            return 0;
        }
        protected override object GetWantedSource(ClassicHealthManager healthManager)
        {
            return healthManager.LastDamageGiver;
        }
    }
}
