/*
 * Serialized tuning for a health manager. It holds max life, minimum HP, defense, armor and
 * last-will settings as handles, plus action lists for low life, damage, healing and death.
 * GenericControllerHealthManager reads maxLifeHandle for resets and max-life changes and runs
 * onDeathGameActions on death.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using System.Collections.Generic;

    public class GenericHealthManagerData : GameData
    {
        /// <summary>
        /// The plain float stays serialized but hidden; the shown manager reads maxLifeHandle
        /// instead.
        /// </summary>
        [HideInInspector, Min(0.1f), System.Obsolete("maxLife is deprecated, used maxLifeHandle.GetValue instead")]
        public float maxLife;
        public HandleFloat maxLifeHandle = new HandleFloat("Max Life", typeof(GenericHealthManagerData));
        public float lowHealthRatio = 0.2f;
        public UpdatableGameActionGroup lowLifeActions;
        public bool useDefaultMaxValueOnUIInit = false;
        public bool keepLifeRatioOnIncreaseMaxLife = true;
        public bool capMaxIncomingDamage = false;
        public float MaxDamageInOneHit = -1;
        public bool minHP = false;
        public HandleFloat minHpPossibleHandle = new HandleFloat(0.1f, "MinHp", typeof(GenericHealthManagerData));
        public HandleFloat defenseHandle = new HandleFloat(0, "Defense", typeof(GenericHealthManagerData));
        public HandleFloat armorHandle = new HandleFloat(0, "Armor", typeof(GenericHealthManagerData));
        public HandleBool lastWillEffectHandle = new HandleBool(false, "LastWill", typeof(GenericHealthManagerData));
        public HandleFloat lastWillTimerHandle = new HandleFloat(0, "LastWillTimer", typeof(GenericHealthManagerData));
        public GameAction[] actionsOnLastWill;

        public List<GameAction> onDamageReceiveGameActions = new List<GameAction>();
        public List<GameAction> onHealGameActions = new List<GameAction>();
        public List<GameAction> onDeathGameActions = new List<GameAction>();
    }
