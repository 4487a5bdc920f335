using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using MagicLib;

/// <summary>
/// This is a very custom and simple system used to represent a standardized possible behavior of the character.
/// Typically, it's a standard attack with a damageReceiver.
/// The kind of attack (distance, melee or special) is given by `AttackData.type`.
/// The attack event is very standard `onAtkStart`, `onAtkExit`, `onAtkStop` with only the `AttackSubBehaviors`
/// weapons subscribed as needed trough `AttackSubBehaviorDatas.neededBehavior`, a special tag of `AttackSubBehaviorDatas`.
/// 
/// Note that we also unfortunately only defining a fixed array of `AttackSubBehaviorDatas` in the inspector. We however
/// added the custom `AttackSubBehaviorDatas` to that array who are then possibly deserialized as the right type.
/// </summary>
public class Attack : GameData, IFlagable
{
    [Serializable]
    public class AttackData : ICloneable
    {
        /// <summary>
        /// Still serialized though hidden, so older assets keep loading.
        /// </summary>
        [HideInInspector]
        [Obsolete("damage is deprecated, used damageHandle.GetValue instead")]
        public float damage = 1;
        public HandleFloat damageHandle = new HandleFloat(1, "Damage", typeof(AttackData));

        public bool playAttackAnimation = true;

        [Tooltip("Use external animation for attack colliders move."), ]
        public bool useColsAnimation = true;

        public string colsAnimationStateName = "Missing Name";
        public string visualAnimationStateName = "Missing Name";

        public ControllerAnimation.ControllerAnimationParameterChange[] visualAnimationAnimatorParam = new ControllerAnimation.ControllerAnimationParameterChange[0];

        public AttackType type;

        public int fightAnimationLayerIndex = 0;
        public int visualAnimationLayerIndex = 0;

        /// <summary>
        /// -1 means no override; Duration uses it only when greater than 0.
        /// </summary>
        public HandleFloat overrideDurationHandle = new HandleFloat(-1, "overrideDuration", typeof(AttackData));

        //Fight Animator
        [SerializeField, Tooltip("Scale animation speed to fit with overrideDuration")]
        public bool scaleAnimDuration = false;
        [SerializeField]
        private float serializedDuration;

        public OnApplyDamageActionGroup actionsToAdd;

        public List<GameAction> singleActionsToAdd;

        public bool overrideOnApplyDamageGroup = false;
        public OnApplyDamageActionGroup overrideApplyDGroup;

        public OnApplyDamageActionGroup actionOnKillToAdd;

        public AttackSubBehaviorData[] allPossibleSubBehaviorData = new AttackSubBehaviorData[0];

        public GameActionWithTimeOffset[] allGameActions = new GameActionWithTimeOffset[0];
        public UpdatableGameActionWithTimeOffset[] allUpdatableGameActions = new UpdatableGameActionWithTimeOffset[0];

        public float GetOverrideDuration(MagicCustomController c)
        {
            return overrideDurationHandle.GetValue(c);
        }

        /// <summary>
        /// Example: override 0.8 gives 0.8; override -1 or 0 gives serializedDuration.
        /// </summary>
        public float Duration(MagicCustomController c)
        {
            float overrideTime = GetOverrideDuration(c);
            if (overrideTime > 0)
            {
                return overrideTime;
            }
            else
            {
                return serializedDuration;
            }
        }

        private void RefreshSerializedDuration()
        {
        }

        public enum AttackType
        {
            Distance,
            Melee,
            Special
        }

        public Animator ColAnimator { get; set; }


        public Animator VisualAnimator { get; set; }

        private List<string> GetAllColAnimStates()
        {
            return null;
        }

        private List<string> GetAllVisualAnimStates()
        {
            return null;
        }
        /// <summary>
        /// Call Duration. Usefull when there a supposition in controller changing durations.
        /// </summary>
        public void RefreshDuration()
        {
            RefreshSerializedDuration();
        }

        /// <summary>
        /// Handles go through the HandleFloat constructor; arrays, lists, action groups and
        /// animators are shared references, so edits to them show in both copies.
        /// </summary>
        public object Clone()
        {
            return new AttackData
            {
                actionsToAdd = this.actionsToAdd,
                actionOnKillToAdd = this.actionOnKillToAdd,
                allPossibleSubBehaviorData = this.allPossibleSubBehaviorData,
                allGameActions = this.allGameActions,
                allUpdatableGameActions = this.allUpdatableGameActions,
                ColAnimator = this.ColAnimator,
                colsAnimationStateName = this.colsAnimationStateName,
                damageHandle = new HandleFloat(this.damageHandle),
                overrideDurationHandle = new HandleFloat(this.overrideDurationHandle),
                fightAnimationLayerIndex = this.fightAnimationLayerIndex,
                overrideApplyDGroup = this.overrideApplyDGroup,
                overrideOnApplyDamageGroup = this.overrideOnApplyDamageGroup,
                playAttackAnimation = this.playAttackAnimation,
                scaleAnimDuration = this.scaleAnimDuration,
                serializedDuration = this.serializedDuration,
                singleActionsToAdd = this.singleActionsToAdd,
                type = this.type,
                useColsAnimation = this.useColsAnimation,
                visualAnimationAnimatorParam = this.visualAnimationAnimatorParam,
                visualAnimationLayerIndex = this.visualAnimationLayerIndex,
                visualAnimationStateName = this.visualAnimationStateName,
                VisualAnimator = this.VisualAnimator
            };
        }
    }


    /// <summary>
    /// True when no flag restriction is set, or when flags holds at least one listed flag.
    /// </summary>
    public bool CanBeChoosed(List<Flag> flags)
    {
        return (!onlyChoosableWhenFlagIsOn || Flag.ContainsOneOf(flags, choosableWhenOneThisFlagIsActive));
    }

    [Serializable]
    public class Couple : FlagDataCouple<AttackData> { }


    /// Standard class to store different data with flags
    [Serializable]
    public class CustomFlagToData : FlagToDataListSimpleClass<AttackData, Couple>
    {
    }


    [Space]
    public bool onlyChoosableWhenFlagIsOn;

    public List<Flag> choosableWhenOneThisFlagIsActive = new List<Flag>();

    public CustomFlagToData allData = new CustomFlagToData();


    /// <summary>
    /// Set current data with fitting flags
    /// </summary>
    /// <param name="flags">flags of the controller</param>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Make sure the current data is set
    /// </summary>
    public void ChooseMe()
    {
        allData.CheckNullCurrentData();
    }

    public void Refresh()
    {
    }

    public void RefreshData()
    {
        // Call after the default data is edited so the list picks up the change.
        allData.DefaultDataChanged();
    }
}
