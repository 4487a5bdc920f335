/*
 * Builds an InflictedDamageGameRunEvent from the last hit recorded by the caller's
 * ClassicHealthManager. The damage taken, cast to int, is passed as both the event value and the
 * damage amount, so the event's value is the damage rather than the eventValue argument. The
 * source prefers the fight collider's current fight component over the collider itself.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class InflictedDamageGameRunEventCreator : HealthRelatedGameRunEventCreator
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

            return new InflictedDamageGameRunEvent(wantedValue, wantedValue, giverType, giverTags, receiverType, receiverTags, fromWeapon, source);
        }

        protected override int GetWantedValue(ClassicHealthManager healthManager)
        {
            // The cast truncates toward zero, so 12.9 damage gives 12.
            return (int)healthManager.LastDamageTaken;
        }
        protected override object GetWantedSource(ClassicHealthManager healthManager)
        {
            // Any giver that is not a FightCollider with a current fight component is returned as
            // it is.
            FightCollider fightCollider = healthManager.LastDamageGiver as FightCollider;
            if (fightCollider is not null && fightCollider.CurrentFightComponent != null)
            {
                return fightCollider.CurrentFightComponent;
            }
            return healthManager.LastDamageGiver;
        }
    }
}
