using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using Tooltip = UnityEngine.TooltipAttribute;
using Magic.Gameplay.GameRunEvents;
using System.Collections;
using Magic.Helpers;
using UnityEngine;

public abstract class GenericStatusBehavior
{
    /// <summary>
    /// Settings object held for subclasses; nothing in this base class reads it.
    /// </summary>
    public StatusFeedbackDataList.StatuFeedbackSettings statuFeedbackSettings;
    

    /// <summary>
    /// Per-stack timer. A negative maxTime marks a stack that never expires on its own.
    /// </summary>
    public class StatusStackInfo
    {
        public float remainingTime = 0f;
        public float maxTime = 0f;
    }

    /// <summary>
    /// Timer for one entry of statusChances, added at the same index so the two lists stay in step.
    /// </summary>
    public class StatusChanceInfo
    {
        public StatusChance statusChance;
        public float remainingTime = 0f;
        public float maxTime = 0f;
    }

    public class StatusContext
    {
        public DamageReceiver hittedTarget;
    }

    MagicCustomController callerController;
    public MagicCustomController CallerController
    {
        get => callerController;
        protected set => callerController = value;
    }
    private StatusContext currentContext = new();

    public StatusContext CurrentContext
    {
        get
        {
            // A fresh object is returned but not stored, so writes to it are lost when the field
            // is null.
            if (currentContext == null)
                return new StatusContext();

            return currentContext;
        }
        private set => currentContext = value;
    }

    StatusBehavior manager;

    /// <summary>
    /// This property represents the heart of your instance, define it and keep it up to date, it will be the one passed to the feedback when 
    /// those feedback actions return what kind of around center position they must move
    /// </summary>
    public StatusBehavior Manager
    {
        get => manager;
        protected set => manager = value;
    }
    GenericStatusData dataReference;

    /// <summary>
    /// This property represents all about data duration and tick rate of your statu
    /// </summary>
    public GenericStatusData MyStatuData
    {
        get => dataReference;
        protected set => dataReference = value;
    }

    /// <summary>
    /// This property represents the current time to justify when the statu must end
    /// Set it at 0 at the start to manage you effect bases on your preferences
    /// </summary>
    public float CountDown { get; protected set; }


    private List<StatusChanceInfo> statusChancesInfos = new();
    private List<StatusStackInfo> stacks = new();
    private List<StatusChance> statusChances = new();

    public List<StatusChance> CurrentStatusChances => statusChances;

    #region CallBack

    public event Action<GenericStatusBehavior> OnStart;
    public event Action<GenericStatusBehavior> OnEnd;
    public event Action<GenericStatusBehavior> OnRefresh;
    public event Action<GenericStatusBehavior> OnStackChanged;

    #endregion

    #region SetsField
    /// <summary>
    /// True once the stack count reaches the configured cap, so with a cap of 5 the fifth stack
    /// already counts as max.
    /// </summary>
    public bool IsMaxStack => stacks.Count >= MyStatuData.maxStackForThisStatusHandle.GetValue(Manager.controller);

    /// <summary>
    /// Running number of stacks
    /// </summary>
    public int NbStacks => MyStatuData.IsStackable() ? stacks.Count : 1;

    /// <summary>
    /// Provides the current statu timer
    /// </summary>
    public virtual float Timer => CountDown;

    /// <summary>
    /// Provides the ratio between current timer and Max duration
    /// </summary>
    public virtual float TimerRatio => CountDown / MaxDuration;

    /// <summary>
    /// Returns the remaining time until the statu ends
    /// </summary>
    public virtual float RemainingTime => MaxDuration - Timer;


    /// <summary>
    /// Provides the ratio relative to the tickRate
    /// </summary>
    public virtual float PeriodicRatio => tickRatecountDown / MyStatuData.tickRateHandle.GetValue(Manager.controller);

    /// <summary>
    /// Simply a getter
    /// Should be used only in update and if necessary
    /// </summary>
    public virtual float MaxDuration => MyStatuData.durationHandle.GetValue(Manager.controller);

    #endregion

    bool IsTickTimeAboveRate => tickRatecountDown > MyStatuData.tickRateHandle.GetValue(Manager.controller);

    float tickRatecountDown = 0;
    bool hasStarted;

    /// <summary>
    /// Every rencountered status will have a list of unique ID depending
    /// on the current Avatar equipped upgrades, it will apply on On Enabled and Unabled events
    /// </summary>
    public List<int> activatedUpgradesId = new();


    #region ConstructorAndInitializers

    /// <summary>
    /// In the constructor you will juste be able to 
    /// provide basic references, the rest SHOULD BE provided in the OnStatuStart Methods
    /// </summary>
    /// <param name="data"></param>
    /// <param name="bhv"></param>
    public GenericStatusBehavior(GenericStatusData data, MagicCustomController controller, StatusBehavior manager, float specificStartTime = 0f)
    {
        CurrentContext = new StatusContext();
        MyStatuData = data;
        CallerController = controller;
        Manager = manager;
        // A non-zero start time lets the status begin partway through its duration.
        CountDown = specificStartTime;
        
        tickRatecountDown = 0.0f;
    }

    /// <summary>
    /// Here access setup reference
    /// Bhv or Data 
    /// should not be called when adding a new Stack cause its only refreshing
    /// </summary>
    public virtual void OnStatuStart()
    {
        // Loads asset dependencies before hasStarted is set, so stack timer resets stay blocked
        // until loading has been requested.
        SingletonNoEdit<ResourceLoader>.singleton.LoadMany(MyStatuData.MagicAssetsDependencies, true);
        hasStarted = true;
    }

    /// <summary>
    /// Fix Update call method, add a ratio multiplier on tick rate to be sure providing
    /// a stable rate time, speed can depend on the called fps
    /// </summary>
    public virtual void OnStatuFixedUpdate()
    {
    }

    /// <summary>
    /// Update call method, add a ratio multiplier on tick rate to be sure providing
    /// a stable rate time, speed can depend on the called fps
    /// </summary>
    public virtual void OnStatuUpdate()
    {
        // While the run says statuses should not update, timers, stacks and temporary chances all
        // freeze for this frame.
        if (!SingletonNoEdit<GameRunManager>.singleton.ShouldUpdateStatus()) return;
        HandleTickUpdate();

        HandleStacksUpdate();

        HandleChanceUpdate();
    }

    private void HandleStacksUpdate()
    {
        // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        for (int i = stacks.Count - 1; i >= 0; i--)
        {
            // Unlimited stacks (maxTime -1) never count down.
            if (stacks[i].maxTime < 0) continue;

            stacks[i].remainingTime -= Time.deltaTime;

            if (stacks[i].remainingTime > 0) continue;

            StatusStackInfo statusToCheck = stacks[i];
            stacks.RemoveAt(i);
            OnStackRemoved(statusToCheck);
        }
    }

    private void HandleChanceUpdate()
    {
        for (int i = statusChancesInfos.Count-1; i >= 0 ; i--)
        {
            if (!statusChancesInfos[i].statusChance.isChanceTemporary) continue;

          
            statusChancesInfos[i].remainingTime -= Time.deltaTime;

            if (!(statusChancesInfos[i].remainingTime <= 0)) continue;

            // Removing the last chance unregisters the whole status from its manager.
            RemoveStatusChance(statusChances[i]);
        }
    }

    private void HandleTickUpdate()
    {
        // Duration is advanced and checked before ticking, so no tick runs on the frame the status
        // expires.
        HandleDuration();

        if (!MyStatuData.isIllimitedTimeEffect && CountDown > MaxDuration)
        {
            Manager.Unregister(this);
            return;
        }

        HandleTicks();
    }

    private void HandleDuration()
    {
        if (MyStatuData.isIllimitedTimeEffect)
            return;

        CountDown += Time.deltaTime;
    }

    private void HandleTicks()
    {
        // A tick rate of zero or less turns periodic effects off entirely.
        if (MyStatuData.tickRateHandle.GetValue(Manager.controller) <= 0) return;

        tickRatecountDown += Time.deltaTime;

        if (!IsTickTimeAboveRate) return;

        try
        {
            // A throwing effect is logged and the tick timer still resets, so one failure does not
            // repeat every frame.
            ApplyEffect();
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

        // Resets to 0 instead of subtracting the rate, so overshoot is dropped. With rate 0.5 and
        // 0.2 s frames, ticks land at 0.6 s, then 1.2 s.
        tickRatecountDown = 0;
    }

    /// <summary>
    /// Here reset references, destroy what was provided in start has required
    /// </summary>
    public virtual void OnStatuEnd()
    {
        // A non-stackable status reports 1 stack here, but RemoveStack returns at once when the
        // list is empty.
        if (NbStacks > 0)
            RemoveStack(NbStacks);

        stacks.Clear();
        
        // Records the feedback id on the fight component after the end feedback runs;
        // CanApplyStatuHit checks that record.
        OnStatuEndFeedbacks(Manager);
        GameActionChangedValues();
        OnEnd?.Invoke(this);
    }

    public virtual void OnStatuHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact,
        FightCollider fightCollider = null)
    {
    }
    public virtual void OnStatuAfterHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact,
        float finalDamage)
    {
    }

    /// <summary>
    /// Should be absolutly avoided to use depends on the nature of your statu, what 
    /// should be used is the CanApplyStatuHit
    /// </summary>
    /// <param name="finalDamage"></param>
    public virtual void OnStatuSimulateReceiveHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact,
        ref float finalDamage)
    {
    }
    public virtual void OnStatuReceiveHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact,
        ref float finalDamage)
    {
    }
    public virtual void OnStatuAfterReceiveHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact,
        ref float finalDamage)
    {
    }

    public virtual void OnStatuLaunchAttack()
    {
    }
    
    public virtual void OnStatuAttackFirstHit(FightComponent fightComp, DamageReceiver receiver, ContactPoint2D contact, FightCollider fightCollider = null)
    {
    }

    public virtual bool CanApplyStatuHit(FightComponent fightComp, FightCollider fightCollider, DamageReceiver receiver)
    {
        // Relies on Unity's object bool conversion, so destroyed data also counts as missing.
        if (!MyStatuData) return false;

        if (!CheckFlagFilter(fightCollider)) return false;

        try
        {
            // Blocks a second application in the same attack once this feedback id was recorded by
            // GameActionChangedValues.
            if (MyStatuData.onlyApplyOnceEffectForAttack && MyStatuData.useStatuFeedback &&
                fightComp.TemporaryStatusApplied.Contains(MyStatuData.statuFeedback))
                return false;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

        // Any exception in these checks is logged and the check is treated as passed.
        try
        {
            if (!MyStatuData.canApplyEffectToGPE && receiver != null &&
                receiver.controller.controllerType == "GPE")
                return false;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

        if (!DrawStatusChance(fightComp, fightCollider, receiver)) return false;

        return true;
    }

    private bool CheckFlagFilter(FightCollider fightCollider)
    {
        try
        {
            // With no filter flag set, every collider passes.
            if (MyStatuData.filterFlag != null)
            {
                bool containsFlag = fightCollider.controller.ContainsFlag(MyStatuData.filterFlag);

                if (MyStatuData.filterType == GenericStatusData.FilterTypeFlag.MustBePresent)
                {
                    if (!containsFlag) return false;
                }
                else if (MyStatuData.filterType == GenericStatusData.FilterTypeFlag.MustNotBePresent)
                {
                    if (containsFlag) return false;
                }
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

        return true;
    }

    protected bool DrawStatusChance(FightComponent fightComp = null, FightCollider fightCollider = null, DamageReceiver receiver = null)
    {
        try
        {
            // Prefers the collider's weapon flag, then the fight component's collider, else null.
            Flag weaponUsed = fightCollider != null ? fightCollider.WeaponUsedFlag :
                (fightComp != null && fightComp.fightCol != null ? fightComp.fightCol.WeaponUsedFlag : null);

            float randomDraw = ComputeStatusChance(fightComp, receiver,fightComp != null ? fightComp.GetAttackSetGroup(weaponUsed) : null, fightComp != null ? weaponUsed : null);

            // A summed chance of 1 or more always applies. At 0.8 a draw above 0.8 rejects, so
            // about 80% succeed. A thrown exception also counts as success.
            if (randomDraw < 1)
            {
                if (UnityEngine.Random.Range(0f, 1f) > randomDraw)
                    return false;
            }
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

        return true;
    }


    public void AddStatusChance(StatusChance statusChance, bool force = false)
    {
        if (statusChance == null)
        {
            MagicDebug.DebugLogError("Trying to add null chances on statu : " + MyStatuData, null);
            // A null chance is replaced by a flat chance so both lists keep the same length.
            statusChance = new StatusChanceFlat();
        }
        
        
        statusChances.Add(statusChance);
        
        statusChancesInfos.Add(new StatusChanceInfo()
        {
            statusChance = statusChance,
            maxTime = statusChance.timeEnable,
            remainingTime = statusChance.timeEnable
        });
    }

    public void RemoveStatusChance(StatusChance statusChance)
    {
        statusChances.Remove(statusChance);

        // Only the first matching info is removed, matching the single removal from statusChances
        // above.
        for (int i = 0; i < statusChancesInfos.Count; i++)
        {
            if (statusChancesInfos[i].statusChance.Equals(statusChance))
            {
                statusChancesInfos.RemoveAt(i);
                break;
            }
        } 
        

        if (statusChances.Count == 0)
        {
            Manager.Unregister(this);
        }
    }


    public void AddOrRemoveUpgrades(List<int> upgradeIds, bool toAdd)
    {
        if (upgradeIds == null || upgradeIds.Count == 0)
            return;

        foreach (int upgradeID in upgradeIds)
        {
            // An id already active is skipped, so enable actions never run twice for it.
            if (toAdd && !activatedUpgradesId.Contains(upgradeID))
            {
                activatedUpgradesId.Add(upgradeID);
                var gameActions = MyStatuData.GetUpgradeData(upgradeID).toExecuteOnEnable;
                if (gameActions == null) continue;
                gameActions.Execute(Manager);
            }

            else if (!toAdd && activatedUpgradesId.Remove(upgradeID))
            {
                var gameActions = MyStatuData.GetUpgradeData(upgradeID).toExecuteOnDisable;
                if (gameActions == null) continue;
                gameActions.Execute(Manager);
            }
        }
    }

    protected virtual float ComputeStatusChance(FightComponent fightComponent, DamageReceiver receiver, AttackSetGroup asg,
        Flag weaponUsed)
    {
        if (statusChances.Count == 0)
        {
            MagicDebug.DebugLogError(
                "Error status chance is empty, still returning true for now : " + MyStatuData, null);
            // With no chances registered, the draw always succeeds.
            return 1f;
        }
            

        float rd = 0;

        for (int i = 0; i < statusChances.Count; i++)
        {
            if (!statusChances[i].IsConditionValid(fightComponent, receiver, asg, weaponUsed))
                continue;
            // Chances of every valid condition are added, e.g. 0.3 + 0.5 gives 0.8.
            rd+=statusChances[i].chance;
        }
        

        return rd;
    }

    /// <summary>
    /// This method stand for "refresh" the statu, by example 
    /// resolving its timer to 0, refresh a potential chance to 
    /// be applied, etc. It depends on the nature of your statu
    /// </summary>
    public virtual void OnRefreshable()
    {
        if (!MyStatuData.IsRefreshable()) return;
        ReinitStacksTime();
        
        OnRefresh?.Invoke(this);
    }

    public virtual void OnReset()
    {
        ReinitStacksTime();
    }

    private void ReinitStacksTime()
    {
        // Before OnStatuStart nothing is reset, not even CountDown.
        if (!hasStarted) return;
        
        for (int i = 0; i < stacks.Count; i++)
        {
            // Also restarts the overall CountDown, so a refresh extends the whole status, not only
            // its stacks.
            stacks[i].remainingTime = stacks[i].maxTime;
        }
        CountDown = 0;
    }

    /// <summary>
    /// This method is for stackable statu, where 
    /// individual timer is specified, if the individual is
    /// finished, the stack should be removed, some Actions exists
    /// for that condition to avoid writing He did writing into effects
    /// </summary>
    public virtual void OnAddable()
    {
    }


    /// <summary>
    /// Special method that represents the a "frame effect" 
    /// will be called only every interval define by the tickRate variable
    /// Here must be placed your status logic that should be applied in loop
    /// </summary>
    public virtual void ApplyEffect()
    {
    }


    /// <summary>
    /// Add a number of stack on the current statut, this one must be already created
    /// </summary>
    /// <param name="stackToApply"></param>
    public void AddStack(int stackToApply, float time, float specificStatusStartTime=0, bool isStackIllimited=false)
    {
        if (stackToApply <= 0)
            return;

        bool couldNotAddOneStack = false;
        int nbStackAdded = 0;

        for (int i = 0; i < stackToApply; i++)
        {
            // Checked on every iteration, so a request that passes the cap adds up to the cap and
            // flags the rest as overflow.
            if (IsMaxStack)
            {
                couldNotAddOneStack = true;
                continue;
            }

            StatusStackInfo info = new StatusStackInfo()
            {
                remainingTime = specificStatusStartTime == 0 ? time : (time-specificStatusStartTime) ,
                maxTime = !isStackIllimited ? time : -1,
                
            };

            stacks.Add(info);
            
            nbStackAdded++;
        }

        if (nbStackAdded > 0)
            OnStackAdded(nbStackAdded);

        // Fires once per call, however many stacks were refused.
        if (couldNotAddOneStack)
            OnTryToAddMaxStack();
    }

    protected virtual void OnStackAdded(int nbStacks)
    {
        // Refreshing first means adding a stack also resets every existing stack timer when the
        // data is refreshable.
        OnRefreshable();

        // With the flag set, adding 3 stacks in one call runs the add-stack actions once instead
        // of 3 times.
        int maxDispatch = MyStatuData.dispatchOnlyOneStackAddedInOneFrame ? 1 : nbStacks;

        for (int i = 0; i < maxDispatch; i++)
        {
            Manager.ExecuteActions(MyStatuData.OnStatuAddStack, this);
        }

        OnStackChanged?.Invoke(this);
    }

    protected virtual void OnTryToAddMaxStack()
    {
        OnRefreshable();
        Manager.ExecuteActions(MyStatuData.OnStatuMaxStacks, this);
    }
    
    /// <summary>
    /// Remove a number of Stack on the current statu, this one must be already created
    /// </summary>
    /// <param name="nbToRemove"></param>
    public virtual void RemoveStack(int nbToRemove)
    {
        if (stacks.Count == 0)
            return;

        // Clamped to the current count; stacks are removed newest first.
        int nbToStop = nbToRemove;

        if (nbToRemove > NbStacks)
            nbToStop = NbStacks;

        for (int i = 0; i < nbToStop; i++)
        {
            if (stacks.Count <= 0) return;

            StatusStackInfo statusToCheck = stacks[stacks.Count-1];
            stacks.RemoveAt(stacks.Count - 1);

            OnStackRemoved(statusToCheck);
        }
    }

    protected virtual void OnStackRemoved(StatusStackInfo stack)
    {
        Manager.ExecuteActions(MyStatuData.OnStatuRemoveStack, this);
        OnStackChanged?.Invoke(this);

        // Unlimited-time statuses stay registered even with no stacks left.
        if (NbStacks == 0 && !MyStatuData.isIllimitedTimeEffect)
            Manager.Unregister(this);
    }

    public virtual void OnStatuStartFeedbacks(StatusBehavior bhv)
    {
        Manager.ExecuteActions(MyStatuData.OnStatuStartFeedback, this);
    }

    public virtual void OnStatuEndFeedbacks(StatusBehavior bhv)
    {
        Manager.ExecuteActions(MyStatuData.OnStatuEndFeedback, this);
    }
    public virtual void OnDeathActions(StatusBehavior bhv)
    {
        Manager.ExecuteActions(MyStatuData.OnDeathActions,this);
    }
    public virtual void OnStatuTickFeedbacks(StatusBehavior bhv)
    {
        Manager.ExecuteActions(MyStatuData.OnStatuTickFeedback, this);
    }

    public virtual void OnStatuHitFeedbacks(StatusBehavior bhv)
    {
        Manager.ExecuteActions(MyStatuData.OnStatuHitFeedback, this);
    }

    public void GameActionChangedValues()
    {
        if (MyStatuData.useStatuFeedback)
        {
            FightComponent fc = null;
            Manager.controller.TryGetSpecificBehavior(ref fc);

            if (fc != null)
            {
                fc.TemporaryStatusApplied.Add(MyStatuData.statuFeedback);
            }
        }
    }

    public virtual void DisplayDamageEffect(DamageReceiver receiver, Vector3 offset, float damage)
    {
        DisplayDamageInfo damageInfo = SingletonScriptableObject<DisplayDamageInfo>.Instance;

        // Zero damage is shown only when the display settings allow it.
        if (damageInfo.stillShowIfZero || damage > 0)
        {
            string damageText = damage.ToString(damageInfo.damageFormat);
            float size = damageInfo.GetSizeMultiplier(damage);
            Color color = damageInfo.GetColor(receiver.LastReceivedDamageType);
            
            StatusFeedbackDataList.DamageVisualSettings customVisualSetting = null;

            if (damageInfo.checkStatuFeedbackModifier && (bool)SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance)
            {
                customVisualSetting = SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance
                    .GetFeedbackSettings(
                        MyStatuData.statuFeedback)?
                    .damageVisualSettings;
                
                // Custom visuals apply only when the feedback settings exist and opt in; otherwise
                // default visuals are used.
                if (
                    SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.GetFeedbackSettings(
                        MyStatuData.statuFeedback)?
                        .useDamageVisualModifier != true
                )
                {
                    customVisualSetting = null;
                }
            }

            FeedbackTextSpawner.SpawnTextFeedback(
                SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.defaultDamageAsset,
                Manager.controller.transform.position + offset, damageText, false, size,
                true, color, customVisualSetting, false, receiver);
        }
    }
    
    public float GetChanceValuesForWeapon(FightComponent fightComp, Flag weaponFlag)
    {
        // No receiver is passed, so chance conditions are evaluated without a target.
        return ComputeStatusChance(fightComp, null, fightComp != null ? fightComp.GetAttackSetGroup(weaponFlag) : null, fightComp != null ? weaponFlag : null );
    }

    #endregion
}
