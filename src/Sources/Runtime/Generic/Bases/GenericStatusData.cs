using System;
using System.Collections.Generic;
using CYVATRA;
using Sirenix.OdinInspector;
using UnityEngine;
using TooltipAttribute = UnityEngine.TooltipAttribute;
using SpaceAttribute = UnityEngine.SpaceAttribute;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Gameplay.GameRunEvents;

public abstract class GenericStatusData : GameData,IDatabaseSaved, IGameActionWithValues
{
    /// <summary>
    /// Types combine as bits, e.g. Stackable | Refreshable = 5. None matches no Is… check.
    /// </summary>
    [Flags]
    public enum StatuType
    {
        None        = 000000000,
        Stackable   = 1 << 0,
        Addeable    = 1 << 1,
        Refreshable = 1 << 2,
        Unique      = 1 << 3,
        Resetable   = 1 << 4
    }

    public enum FilterTypeFlag
    {
        MustBePresent,
        MustNotBePresent,
    }

    #region Fields

    /// <summary>
    /// Hidden identifier returned by GetGuid; kept serialized with the asset.
    /// </summary>
    [SerializeField, HideInInspector] private string guid = null;


    /// <summary>
    /// Must be selected
    /// Also referred as DisplayDuration it provides 
    /// the configurable duration of the execution effect
    /// </summary>
    public HandleFloat durationHandle = new(0f, "Duration", typeof(GenericStatusData));

    /// <summary>
    /// Configurable parameter, it provides
    /// the duration before next ticks (must be used
    /// in combination with the DurationHandle property)
    /// </summary>
    public HandleFloat tickRateHandle = new(0f, "TickRate", typeof(GenericStatusData));

    /// <summary>
    /// Number of Stacks to apply when adding some new stack on this status
    /// </summary>
    public HandleInt stackToApplyHandle = new(1, "StackToApply", typeof(GenericStatusData));

    /// <summary>
    /// Max number of Stack that this statu can be affected with
    /// </summary>
    public HandleInt maxStackForThisStatusHandle = new(5, "MaxStackForThisStatus", typeof(GenericStatusData));


    /// <summary>
    /// Not read by the status behavior code.
    /// </summary>
    public float delay = 0;

    
    public StatuTargetType target;

    // Statu effect type
    [Flags]
    public enum StatuTargetType
    {
        None = 0,
        Launcher = 1 << 0,
        Receiver = 1 << 1,
    }

    public StatuType statuType;
    /// <summary>
    /// When true, stacks get maxTime -1 and never expire by timer.
    /// </summary>
    public HandleBool isStackIllimitedTime = new(false, nameof(isStackIllimitedTime), typeof(GenericStatusData));

    /// <summary>
    /// If this effect cannot be manually stopped
    /// </summary>
    public bool isIllimitedTimeEffect;
    public bool isDispelable;
    
    public bool cantBeLethal;    // damage over time or similar effects can't kill the player
    
    /// <summary>
    /// For effects being applied and refreshing for each stack, only apply the first one
    /// </summary>
    public bool dispatchOnlyOneStackAddedInOneFrame;

    #region HudIcon

    [Space]
    public bool displayHUDFeedback;  // if false, no hud feedback is spawned, but it's still displayed in the character window.
    public Sprite HUDIcon;
    [HudFeedbackStyle]
    public int iconStyleIndex;

    #endregion

    #region SpriteEffect

    [Space]
    public bool useStatuFeedback;
    /// <summary>
    /// Id recorded on the fight component at status end and checked by
    /// onlyApplyOnceEffectForAttack.
    /// </summary>
    [StatuFeedback] public int statuFeedback;

    #endregion

    #region DamageEffect

    [Tooltip("This prevent for crit to append twice")]
    public bool onlyApplyOnceEffectForAttack = true;

    #endregion

    #region Flag

    [Space]
    public Flag filterFlag;
    public FilterTypeFlag filterType;

    #endregion

    #region AvatarInteraction

    public bool canApplyEffectToGPE;

    [Space]
    public List<UpgradeData> availablesUpgrades = new List<UpgradeData>();

    #endregion

    #region Huffs

    [Space]
    public GameAction[] OnStatuAddStack;
    public GameAction[] OnStatuRemoveStack;
    public GameAction[] OnStatuMaxStacks;
    #endregion

    #region Feedback

    [Space]
    public GameAction[] OnStatuStartFeedback;
    public GameAction[] OnStatuEndFeedback;
    public GameAction[] OnStatuTickFeedback;
    public GameAction[] OnStatuHitFeedback;
    public GameAction[] OnDeathActions;

    #endregion

    #endregion

    [Serializable]
    public class UpgradeData
    {
        /// <summary>
        /// GetUpgradeData matches on this id; with duplicate ids the first entry in the list wins.
        /// </summary>
        public int ID = -1;
        public string name = "Default Upgrade";

        public List<GameAction> toExecuteOnEnable = new List<GameAction>();
        public List<GameAction> toExecuteOnDisable = new List<GameAction>();
    }

    public abstract GenericStatusBehavior CreateInstance(MagicCustomController caller, StatusBehavior manager, float specificStartTime);

    public string GetGuid()
    {
        return guid;
    }

    public override bool ShouldAutoGetMagicAssetsDependencies => true;
    public UpgradeData GetUpgradeData(int id)
    {
        foreach (var upgradeData in availablesUpgrades)
        {
            if (upgradeData.ID == id)
                return upgradeData;
        }

        // Unknown ids give null.
        return null;
    }

    public virtual void FillValuesAsString(ref List<string> values)
    {
        // Uses the first player's controller; null is passed when no player exists.
        int duration = (int)durationHandle.GetValue(PlayerSpawner.GetFirstPlayer()?.controller);
        if (duration >= 60)
        {
            // 60 s or more is shown in whole minutes, e.g. 150 s shows as 2; shorter durations
            // stay in seconds.
            duration = (int)(duration / 60f);
        }
        values.Add(duration.ToString());
    }

    public bool IsStackable()
    {
        return statuType.HasFlag(StatuType.Stackable);
    }

    public bool IsAddeable()
    {
        return statuType.HasFlag(StatuType.Addeable);
    }

    public bool IsRefreshable()
    {
        return statuType.HasFlag(StatuType.Refreshable);
    }

    public bool IsUnique()
    {
        return statuType.HasFlag(StatuType.Unique);
    }
    
    public bool IsResetable()
    {
        return statuType.HasFlag(StatuType.Resetable);
    }
}
