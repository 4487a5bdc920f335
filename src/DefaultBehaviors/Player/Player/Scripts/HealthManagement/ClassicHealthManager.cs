/*
 * Tracks a controller's life, with an optional temporary health pool on top and "permanent damage"
 * that limits how far healing can restore. A hit in ApplyDamage goes through the one-hit cap,
 * percentage armor, flat defense and temporary-health absorption, then is clamped, checked for a
 * refill or death (with an optional last-will delay), and raises events. AddHealth, ResetLife and
 * max-life changes can clear the low-life state, while only ApplyDamage and InitLife can set it;
 * each change starts or stops lowLifeActions and raises OnLowLifeStatusChange. OnEnableBehavior
 * subscribes OnMaxLifeChange to the max-life handle, OnDisableBehavior unsubscribes it, and
 * SetThisFlags moves the subscription when the data set changes.
 */
using Magic;
using Magic.Enums;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClassicHealthManager : GenericControllerHealthManager, IOnEnable, IOnDisable, IDuplicable, IPooled
{
    #region Variables
    /// <summary>
    /// Part of max life that healing cannot restore: AddHealth caps currentLife at currentMaxLife
    /// minus this value.
    /// </summary>
    private float permanentDamage = 0f;
    private bool isLowLife;
    /// <summary>
    /// Set when a lethal hit refilled life; the next ApplyPermanentDamage consumes it and skips, so
    /// that hit never turns into permanent damage after the refill.
    /// </summary>
    private bool justRefillLife;
    #endregion

    #region Properties
    public ProgressBarUI LifeBar { get; set; }
    public float CurrentPermanentDamage { get => permanentDamage; set => permanentDamage = value; }
    #endregion

    #region Events
    public event System.Action OnReceiveDamage;
    public event System.Action OnReceiveHealing;
    public event System.Action<bool> OnLowLifeStatusChange;
    #endregion

    public TemporaryHealthInstance TemporaryHealth { get; set; }

    /// <summary>
    /// Temporary health is added on top, e.g. a base of 40 with 10 temporary health reports 50.
    /// </summary>
    public override float CurrentLife => base.CurrentLife + (TemporaryHealth != null ? TemporaryHealth.CurrentTempHealth : 0);

    public override float CurrentMaxLife
    {
        get
        {
            // The floor of 1 keeps the CurrentLife / CurrentMaxLife ratios used below from
            // dividing by zero.
            if (TemporaryHealth == null) return Mathf.Max(1, base.CurrentMaxLife);
            return Mathf.Max(1, base.CurrentMaxLife + TemporaryHealth.CurrentMaxLife);
        }
    }

    public object LastDamageGiver { get; private set; }

    public object LastHealGiver { get; private set; }
    public float LastDamageTaken { get; private set; } = 0;
    public float LastHealGiven { get; private set; } = 0;
    public float LastPermanentDamagesHeal { get; private set; } = 0;
    /// <summary>
    /// The event fires on every assignment, so callers check IsLowLife first to raise it only on a
    /// real change.
    /// </summary>
    public bool IsLowLife { get => isLowLife; private set { isLowLife = value; OnLowLifeStatusChange?.Invoke(isLowLife); } }

    #region Methods
    public void InitLife()
    {
        // The handle value, floored at 1, is used as both current and max life, so life starts
        // full.
        InitLife(Mathf.Max(allData.CurrentData.maxLifeHandle.GetValue(controller), 1), Mathf.Max(allData.CurrentData.maxLifeHandle.GetValue(controller), 1));
        
        permanentDamage = 0;

        LastDamageTaken = 0;
        LastHealGiven = 0;
        LastPermanentDamagesHeal = 0;

        IsLowLife = false;
        justRefillLife = false;

        TemporaryHealth = null;
    }

    public override void InitLife(float currentLife, float maxLife)
    {
        this.currentLife = currentLife;

        // The bar is first built at the handle's default max, then grown to the real max through
        // IncreaseMaxLife; e.g. default 100 and maxLife 150 give IncreaseMaxLife(50). comeFromInit
        // keeps onHealGameActions from running.
        if (allData.CurrentData.useDefaultMaxValueOnUIInit)
        {
            currentMaxLife = allData.CurrentData.maxLifeHandle.defaultValue;
            if (LifeBar) LifeBar.InitProgressBar(CurrentMaxLife);
            RefreshLifeBar(true, true);
            if (maxLife != allData.CurrentData.maxLifeHandle.defaultValue)
            {
                IncreaseMaxLife(maxLife - allData.CurrentData.maxLifeHandle.defaultValue, true, true);
                RefreshLifeBar(true, true);
            }
        }
        else
        {            
            currentMaxLife = maxLife;
            if (LifeBar) LifeBar.InitProgressBar(CurrentMaxLife);
            RefreshLifeBar(true, true);
        }

        ApplyLowLifeIfNeeded();
    }

    public void AddTemporaryHealth(TemporaryHealthData tempHealthData)
    {
        // Only one instance is kept; a new one replaces any previous instance without notifying
        // it.
        TemporaryHealthInstance newTemp = tempHealthData.CreateInstance(this);

        TemporaryHealth = newTemp;
        newTemp.OnStart(this);

        if (LifeBar)
        {
            RefreshLifeBar(true);
        }
    }

    public void RemoveTemporaryHealth(TemporaryHealthInstance tempHealthInstance)
    {
        // The argument is not compared; whichever instance is current is cleared.
        TemporaryHealth = null;

        if (LifeBar)
        {
            RefreshLifeBar(true);
        }
    }

    public void ApplyPermanentDamage(float permaDmg)
    {
        if (justRefillLife)
        {
            justRefillLife = false;
            return;
        }

        // permaDmg is a percentage of the last hit, e.g. a 40 damage hit with permaDmg 25 adds 10.
        // There is no clamp here, unlike AddPermanentDamage.
        permanentDamage += LastDamageTaken * (permaDmg / 100f);

        if (LifeBar)
        {
            // AuxiliaryRatio is a 0 to 100 percentage of max life.
            LifeBar.AuxiliaryRatio = permanentDamage / CurrentMaxLife * 100;
        }


        RefreshLifeBar(true);
    }

    public void UpdatePermanentDamage()
    {
        if (LifeBar)
        {
            LifeBar.AuxiliaryRatio = permanentDamage / CurrentMaxLife * 100;
        }

        RefreshLifeBar(true);
    }

    public void HealPermanentDamage(float healAmount)
    {
        // Clamped at 0 below, but AddHealth still receives the full healAmount.
        permanentDamage -= healAmount;

        if (permanentDamage < 0)
        {
            permanentDamage = 0;
        }

        AddHealth(healAmount, false, controller);
        UpdatePermanentDamage();
    }

    public void AddPermanentDamage(float permanentDamage)
    {
        float previousPermaDamage = CurrentPermanentDamage;
        CurrentPermanentDamage += permanentDamage;
        // Permanent damage may not exceed missing life: max 100, life 70, existing 20, add 15
        // gives 35, clamped to 30, so LastPermanentDamagesHeal becomes 10.
        CurrentPermanentDamage = Mathf.Clamp(CurrentPermanentDamage, 0f, CurrentMaxLife - CurrentLife);

        LastPermanentDamagesHeal = CurrentPermanentDamage - previousPermaDamage;

        if (LifeBar)
        {
            LifeBar.AuxiliaryRatio = CurrentPermanentDamage / CurrentMaxLife * 100;
        }
        RefreshLifeBar(true);
    }

    public override void ApplyDamage(float dmg, bool ignoreArmor = false, object source = null)
    {
        // Nothing is recorded or raised when the controller cannot lose life.
        if (!CanLooseLife) return;

        float damageToApply = dmg;

        //Use MaxDamageInOneHit
        if (allData.CurrentData.capMaxIncomingDamage && allData.CurrentData.MaxDamageInOneHit >= 0 && damageToApply > allData.CurrentData.MaxDamageInOneHit)
        {
            damageToApply = allData.CurrentData.MaxDamageInOneHit;
        }

        if (!ignoreArmor)
        {
            float currentArmorValue = 0;

            //Use Armor
            if (allData.CurrentData.armorHandle.GetValue(controller) > 0f)
            {
                currentArmorValue = allData.CurrentData.armorHandle.GetValue(controller);
                // Armor is a percentage cut and defense is subtracted after it: 50 damage, armor
                // 20, defense 5 gives 50 * 0.8 - 5 = 35.
                damageToApply *= 1f - currentArmorValue / 100f;
            }

            float currentDefenseValue = 0;
            //Use Defense
            if (allData.CurrentData.defenseHandle.GetValue(controller) > 0f)
            {
                currentDefenseValue = allData.CurrentData.defenseHandle.GetValue(controller);
                damageToApply -= currentDefenseValue;
            }
        }

        if (damageToApply < 0)
        {
            damageToApply = 0;
        }

        // Temporary health absorbs first and returns the remainder that reaches real life.
        damageToApply = TemporaryHealth != null ? TemporaryHealth.ApplyDamage(this, damageToApply) : damageToApply;

        // Captured before the change so death handling below runs only on the transition into
        // death.
        bool wasDead = IsDead;

        currentLife -= damageToApply;
        currentLife = Mathf.Clamp(currentLife, 0, currentMaxLife);

        if (allData.CurrentData.minHP)
        {
            // A minimum HP floor can keep life above zero, which keeps the death branch from
            // running.
            currentLife = Mathf.Max(currentLife, allData.CurrentData.minHpPossibleHandle.GetValue(controller));
        }

        // The value kept is after armor and absorption but before clamping; ApplyPermanentDamage
        // reads it.
        LastDamageTaken = damageToApply;
        LastDamageGiver = source;

        // Refilling marks justRefillLife so the following permanent-damage call is skipped.
        if (CurrentLife == 0 && RefillLifeWhenDead)
        {
            ResetLife();
            justRefillLife = true;
        }

        if (!wasDead && IsDead)
        {
            if (allData.CurrentData.lastWillEffectHandle.GetValue(controller))
            {
                // Last will holds life at 1, then two delayed calls with the same timer run
                // OnDeath and zero life.
                currentLife = 1;
                MagicUtility.RunAfter(() => OnDeath(), allData.CurrentData.lastWillTimerHandle.GetValue(controller));
                MagicUtility.RunAfter(() => currentLife = 0, allData.CurrentData.lastWillTimerHandle.GetValue(controller));
                allData.CurrentData.actionsOnLastWill?.Execute(this);
            }
            else
            {
                OnDeath();
            }
        }

        OnReceiveDamage?.Invoke();
        allData.CurrentData.onDamageReceiveGameActions?.Execute(this);

        ApplyLowLifeIfNeeded();
        RefreshLifeBar();
    }

    private void ApplyLowLifeIfNeeded()
    {
        // Only enters low life; leaving it is handled by AddHealth, ResetLife and
        // OnMaxLifeChangeIntern.
        if (CurrentLife / CurrentMaxLife <= allData.CurrentData.lowHealthRatio)
        {
            if (!IsLowLife)
            {
                IsLowLife = true;
                allData.CurrentData.lowLifeActions.StartAll(this);
            }
        }
    }

    public override void AddHealth(float health, bool comeFromInit = false, object source = null)
    {
        float initHealth = currentLife;
        currentLife += health;
        // Capped by permanent damage: max 100, permanent 30, life 60, heal 50 gives 70 and
        // LastHealGiven 10.
        currentLife = Mathf.Clamp(currentLife, 0, currentMaxLife - permanentDamage);

        if (currentLife > initHealth)
        {
            LastHealGiven = currentLife - initHealth;
        }
        else
        {
            LastHealGiven = 0;
        }

        LastHealGiver = source;

        if (CurrentLife / CurrentMaxLife > allData.CurrentData.lowHealthRatio && IsLowLife == true)
        {
            IsLowLife = false;
            allData.CurrentData.lowLifeActions.StopAll(this);
        }

        OnReceiveHealing?.Invoke();

        // OnReceiveHealing still fires during init; only the game actions are suppressed.
        if (!comeFromInit) allData.CurrentData.onHealGameActions?.Execute(this);

        RefreshLifeBar();
    }

    public override void ResetLife()
    {
        base.ResetLife();
        // Permanent damage is cleared after the base reset, and the bar's auxiliary part is zeroed
        // to match.
        permanentDamage = 0;

        if (LifeBar)
        {
            LifeBar.AuxiliaryRatio = 0;
        }

        RefreshLifeBar(true);

        if (IsLowLife)
        {
            IsLowLife = false;
            allData.CurrentData.lowLifeActions.StopAll(this);
        }
    }

    public override void IncreaseMaxLife(float toAdd, bool increaseCurrentHealth = true, bool comeFromInit = false)
    {
        // Max life does not change while life is zero or below.
        if (currentLife <= 0) return;

        float initRatio = LifeRatio;

        // Relative to the old max, e.g. 100 plus 50 gives 0.5; it is passed on to the bar.
        float changeRatio = toAdd / CurrentMaxLife;

        currentMaxLife += toAdd;

        if (currentMaxLife <= 0)
        {
            currentMaxLife = 1;
        }

        if (TemporaryHealth != null) TemporaryHealth.OnIncreaseMaxLife(toAdd);

        currentLife = Mathf.Clamp(currentLife, 1, currentMaxLife);

        if (increaseCurrentHealth)
        {
            // Keeping the ratio: 0.5 of a new max of 150 targets 75, and AddHealth adds the
            // difference, still capped by permanent damage.
            float newValue = initRatio * Mathf.Max(currentMaxLife, 1);

            if (allData.CurrentData.keepLifeRatioOnIncreaseMaxLife)
            {
                AddHealth(newValue - currentLife, comeFromInit);
            }
        }

        OnMaxLifeChangeIntern(changeRatio);

        // Death handling here uses the DamageReceiver settings when one exists.
        if (currentLife <= 0)
        {
            if (controller.TryGetSpecificBehavior<DamageReceiver>(out DamageReceiver damageReceiver))
            {
                if (allData.CurrentData.lastWillEffectHandle.GetValue(controller))
                {
                    MagicUtility.RunAfter(() => OnDeath(), allData.CurrentData.lastWillTimerHandle.GetValue(controller));
                }
                else
                {
                    OnDeath();
                }

                if (damageReceiver.desactivateColliderOnDeath)
                {
                    // The object is deactivated after the delay only if the controller is still
                    // active then.
                    MagicUtility.RunAfter(() => { if (controller.gameObject.activeInHierarchy) gameObject.SetActive(false); }, damageReceiver.desactivateAfterDelay);
                }

                if (damageReceiver.desactivateVFXOnDeath)
                {
                    // This return leaves the whole method.
                    if (damageReceiver.VFXToDisable == null) return;
                    for (int i = 0; i < damageReceiver.VFXToDisable.Length; i++)
                    {
                        damageReceiver.VFXToDisable[i]?.SendEvent(damageReceiver.disableVFXEventName);
                    }
                }
            }
            else
            {
                OnDeath();
            }
        }
    }

    public void SetMaxLifeTo(float newValue)
    {
        // Computed against the old max before assigning, e.g. 100 to 80 gives -0.2. The field is
        // floored at 0 here, while CurrentMaxLife still reports at least 1.
        float changeRatio = (newValue - CurrentMaxLife) / CurrentMaxLife;
        currentMaxLife = newValue;
        if (currentMaxLife <= 0)
        {
            currentMaxLife = 0;
        }
        currentLife = Mathf.Clamp(currentLife, 1, CurrentMaxLife);

        OnMaxLifeChangeIntern(changeRatio);
    }

    private void OnMaxLifeChangeIntern(float changeRatio)
    {
        if (LifeBar)
        {
            LifeBar.AuxiliaryRatio = permanentDamage / CurrentMaxLife * 100;
        }

        if (LifeBar) LifeBar.ApplyNewMaxLife(changeRatio);

        // Raising max life can lift the ratio above the threshold and end low life.
        if (CurrentLife / CurrentMaxLife > allData.CurrentData.lowHealthRatio && IsLowLife == true)
        {
            IsLowLife = false;
            allData.CurrentData.lowLifeActions.StopAll(this);
        }

        RefreshLifeBar(true);
    }

    public void RefreshLifeBar(bool force = false, bool instant = false)
    {
        if (LifeBar)
        {
            // force and instant are passed through to the bar's progress animation.
            LifeBar.ApplyNewProgressRatio(LifeRatio, force, instant);
            LifeBar.UpdateValues(CurrentLife, CurrentMaxLife);
        }
    }

    public void OnEnableBehavior()
    {
        if (ReinitLifeOnEnable)
        {
            InitLife();

            RefreshLifeBar();

            OnMaxLifeChange(currentMaxLife);
            RefreshLifeBar(true, true);
        }

        // Removing before adding keeps repeated enables from subscribing twice.
        allData.CurrentData.maxLifeHandle.OnValueChanged -= OnMaxLifeChange;
        allData.CurrentData.maxLifeHandle.OnValueChanged += OnMaxLifeChange;
    }

    public void OnDisableBehavior()
    {
        // Low-life actions stop on disable, but IsLowLife keeps its value.
        allData.CurrentData.lowLifeActions.StopAll(this);
        allData.CurrentData.maxLifeHandle.OnValueChanged -= OnMaxLifeChange;
    }

    private void Update()
    {
        // Temporary health is ticked every frame while one is present.
        TemporaryHealth?.OnUpdate(this);
    }

    public override void SetThisFlags(List<Flag> flags)
    {
        // The old handle is kept so the subscription can be removed from it after the data set
        // changes.
        HandleFloat previousMaxLifeHandle = allData.CurrentData.maxLifeHandle;
        float previousCurrentLife = currentLife;

        if (allData.RefreshCurrentDataFromFlags(flags))
        {
            previousMaxLifeHandle.OnValueChanged -= OnMaxLifeChange;
            allData.CurrentData.maxLifeHandle.OnValueChanged += OnMaxLifeChange;

            InitLife();

            // Max life comes from the new data, but current life is restored to its value before
            // the switch.
            currentLife = previousCurrentLife;
            RefreshLifeBar(true, true);
        }
    }

    public IEnumerator OnPrePool()
    {
        // No work is needed before pooling.
        yield break;
    }

    public void OnInstantiate()
    {
        // With ReinitLifeOnEnable off, life is initialized once here; otherwise OnEnableBehavior
        // does it on each enable.
        if (!ReinitLifeOnEnable)
        {
            InitLife();
            RefreshLifeBar();
        }
    }

    public void OnRelease()
    {

    }
    #endregion
}
