/*
 * Runs action groups while the controller's life ratio sits inside a configured band. The band is
 * rechecked on enable and on every damage or healing event from the health manager. On disable the
 * current band is left, so its actions are exited and stopped.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

    public class LifeThresholdBehavior : MagicBehavior, IOnEnable, IOnDisable
    {
        [Required]
        public LifeThresholdBehaviorData data;
        [Required]
        public ClassicHealthManager healthManager;

        private LifeThresholdBehaviorData.Threshold currentTreshold;

        public void OnEnableBehavior()
        {
            healthManager.OnReceiveDamage += OnReceiveDamages;
            healthManager.OnReceiveHealing += OnReceiveHealing;
            CheckThresholds();
        }

        public void OnDisableBehavior()
        {
            healthManager.OnReceiveDamage -= OnReceiveDamages;
            healthManager.OnReceiveHealing -= OnReceiveHealing;
            ChangeThreshold(null);
        }

        public void OnReceiveDamages()
        {
            CheckThresholds();
        }

        public void OnReceiveHealing()
        {
            CheckThresholds();
        }

        private void CheckThresholds()
        {
            var newThreshold = data.GetThreshold(healthManager.LifeRatio);
            ChangeThreshold(newThreshold);
        }

        private void ChangeThreshold(LifeThresholdBehaviorData.Threshold newThreshold)
        {
            // Nothing happens when the band is unchanged, so repeated hits inside one band do not
            // retrigger actions. The order is exit actions, stop updatables, swap, start
            // updatables, enter actions, and a null band runs only the exit side.
            if (newThreshold != currentTreshold)
            {
                currentTreshold?.exitThresholdActions?.Execute(this);
                currentTreshold?.updatableActions.StopAll(this);
                currentTreshold = newThreshold;
                currentTreshold?.updatableActions.StartAll(this);
                currentTreshold?.enterThresholdActions?.Execute(this);
            }
        }

        protected override void LinkAllDependencies()
        {
            if (healthManager == null)
            {
                // Searches the whole hierarchy from the root, and only when no health manager is
                // assigned.
                healthManager = controller.transform.root.GetComponentInChildren<ClassicHealthManager>();
            }
        }
    }
