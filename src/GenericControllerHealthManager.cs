/*
 * Abstract health base for a controller. Subclasses implement how life is set, damaged, healed and
 * grown, while this class keeps the current and max life fields and derives the ratio and death
 * state from the overridable getters. Its active tuning asset is picked from flags. On death it
 * notifies the DeathManager first and then runs the data's death actions, and a change of the
 * max-life handle becomes an IncreaseMaxLife call.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using System;

    public abstract class GenericControllerHealthManager : MagicBehavior, IFlagable
    {
        [Required]
        public DeathManager deathManager;
        public GenericControllerHealthFlagToData allData = new GenericControllerHealthFlagToData();
        protected float currentLife;
        protected float currentMaxLife;


        public bool CanLooseLife { get; set; } = true;
        public bool ReinitLifeOnEnable { get; set; } = true;

        public abstract void InitLife(float currentLife, float maxLife);
        public abstract void ApplyDamage(float dmg, bool ignoreDefense = false, object source = null);
        public abstract void AddHealth(float health, bool comeFromInit = false, object source = null);
        public abstract void IncreaseMaxLife(float toAdd, bool increaseCurrentHealth = true, bool comeFromInit = false);

        public float LifeRatio { get => CurrentLife / CurrentMaxLife; }
        /// <summary>
        /// Zero life counts as dead, not only negative life.
        /// </summary>
        public bool IsDead { get => CurrentLife <= 0; }
        public virtual float CurrentLife
        {
            get => currentLife;
        }
        public virtual float CurrentMaxLife
        {
            get => currentMaxLife;
        }
        public virtual float CurrentMaxLifeNoTemporary
        {
            get => currentMaxLife;
        }
        public bool RefillLifeWhenDead { get; set; }

        /// <summary>
        /// Scales the ratio by the max before delegating, so a ratio of 0.5 with maxLife 200
        /// becomes InitLife(100, 200).
        /// </summary>
        public virtual void InitLifeWithRatio(float currentLifeRatio, float maxLife)
        {
            InitLife(currentLifeRatio * maxLife, maxLife);
        }

        #region MagicBehavior
        public virtual void SetThisFlags(List<Flag> flags)
        {
            allData.RefreshCurrentDataFromFlags(flags);
        }

        protected override void LinkAllDependencies()
        {
            // The controller's children are searched only when no DeathManager is assigned, so a
            // reference set in the inspector wins.
            if (deathManager == null)
            {
                deathManager = controller.GetComponentInChildren<DeathManager>();
            }
        }
        #endregion

        protected void OnDeath()
        {
            if (deathManager)
            {
                deathManager.ReactToDeath();
            }
            // The null-conditional skips the death actions when the current data has no list; they
            // run after the DeathManager reaction.
            allData.CurrentData.onDeathGameActions?.Execute(this);
        }

        public virtual void ResetLife()
        {
            // Refills current life to the max read from the handle for this controller, while
            // currentMaxLife is left as it is.
            currentLife = allData.CurrentData.maxLifeHandle.GetValue(controller);
        }

        [Button]
        private void CreateNewData()
        {
            ScriptableCreator.CreateScriptable<GenericHealthManagerData>();
        }

        public virtual void OnMaxLifeChange(float oldValue)
        {
            float currentLifeMax = allData.CurrentData.maxLifeHandle.GetValue(controller);
            // Both values are floored at 1 before comparing. Old 100 and new 150 calls
            // IncreaseMaxLife(50) with current health raised too, while old 0 and new 0.5 both
            // clamp to 1, so nothing happens.
            float newNotZero = Mathf.Max(1, currentLifeMax);
            float oldnotZero = Mathf.Max(1, oldValue);
            if (newNotZero != oldnotZero)
            {
                IncreaseMaxLife(newNotZero - oldnotZero);
            }
        }

        /// <summary>
        /// Typed class stuff
        /// </summary>
        [Serializable]
        public class GenericControllerHealthCouple : FlagDataCouple<GenericHealthManagerData> { }

        [Serializable]
        public class GenericControllerHealthFlagToData : FlagToDataList<GenericHealthManagerData, GenericControllerHealthCouple> { }
    }
