/*
 * Builds a DodgeAttackGameRunEvent from the caller's DamageReceiver and the collider it last
 * blocked. The event records the damage that hit would have dealt, that damage as a share of
 * current life, whether it would have been lethal, and whether the Dash state was active. Without
 * a DamageReceiver or a last block collider, it carries zero values and false flags.
 */
using Magic.StateMachine;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class DodgeAttackGameRunEventCreator : GameRunEventCreator
    {
        public override GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour actionCaller, MonoBehaviour giver)
        {
            DamageReceiver damageReceiver = actionCaller.GetSpecificMagicBehavior<DamageReceiver>();
            float damageReceived = 0f;
            float percentageOfLifeReceived = 0;
            bool couldBeLethal = false;
            bool dodgeWithDash = false;
            
            if (damageReceiver != null)
            {
                if (damageReceiver.LastBlockCollider != null)
                {
                    damageReceived = damageReceiver.GetFinalDamage(damageReceiver.LastBlockCollider.allData.CurrentData,
                        damageReceiver.LastBlockCollider.CurrentFightComponent, damageReceiver.LastBlockCollider.CurrentDamage);
                    ClassicHealthManager healthManager = damageReceiver.controller.GetSpecificBehaviorOrNull<ClassicHealthManager>();
                    if (healthManager != null)
                    {
                        // Lethal when current life is at or below the damage. Without a health
                        // manager, both life-based values keep their defaults.
                        couldBeLethal = healthManager.CurrentLife <= damageReceived;
                        // Clamped to 0..1: 30 damage against 120 life gives 0.25, while 150
                        // against 120 clamps to 1.
                        percentageOfLifeReceived = Mathf.Clamp01(damageReceived / healthManager.CurrentLife);
                    }

                    StateMachine.StateMachine stateMachine = damageReceiver.controller.GetSpecificBehaviorOrNull<StateMachine.StateMachine>();
                    dodgeWithDash = stateMachine != null && stateMachine.IsStateActive("Dash");
                }
            }

            return new DodgeAttackGameRunEvent(eventValue, damageReceived, percentageOfLifeReceived, couldBeLethal, dodgeWithDash);
        }
    }
}
