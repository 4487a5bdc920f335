/*
 * Lets a character counter-attack after being hit. Enabling with a Param picks settings from
 * flags, clears the counters, subscribes to the damage receiver's hit event, and can freeze the
 * decision list with a global cooldown. Each hit that passes the valid-hit conditions is counted
 * along with its damage. The launch conditions then decide whether to cancel the current attack
 * and perform the counter weapon attack. The behaviour switches itself off when its end time
 * elapses or its counter limit is reached; disabling unsubscribes and clears the counters.
 */
using System.Collections.Generic;
using UnityEngine;

public class CounterAttackBehavior : ActivableMagicBehavior, IOnUpdate, IFlagable
{
    #region CounterAttackDataCouple, CounterAttackFlagToData
    [System.Serializable]
    public class CounterAttackDataCouple : FlagDataCouple<CounterAttackBehaviorData>
    {
    }

    [System.Serializable]
    public class CounterAttackFlagToData : FlagToDataList<CounterAttackBehaviorData, CounterAttackDataCouple>
    {
    }
    #endregion

    /// <summary>
    /// Enable parameter carrying the flags used to select the current data.
    /// </summary>
    public class Param : EnableParam
    {
        public List<Flag> flags;
        public Param(List<Flag> flags)
        {
            this.flags = flags;
        }
    }


    public DamageReceiver damageReceiver;
    public ClassicFightComponent fightComponent;
    public GenericCombatBehaviorHandler combatHandler;

    /// <summary>
    /// Counts only hits that passed the valid-hit conditions; TotalReceivedDamages sums the damage
    /// of those same hits.
    /// </summary>
    public int NbTimesHitted { get; private set; } = 0;
    public int NbTimesCounterAttacked { get; private set; } = 0;
    public float TotalReceivedDamages { get; private set; } = 0;
    /// <summary>
    /// Seconds since enabling, advanced only while the behaviour is active.
    /// </summary>
    private float elapsedTime = 0f;

    public CounterAttackFlagToData allData = new CounterAttackFlagToData();

    private void ResetValues()
    {
        elapsedTime = 0;
        NbTimesHitted = 0;
        NbTimesCounterAttacked = 0;
        TotalReceivedDamages = 0;
    }

    protected override void EnableBehavior(EnableParam param)
    {
        // Any other parameter type leaves the behaviour with no data refresh and no hit
        // subscription.
        if (param is not Param)
            return;
        Param behParam = param as Param;

        allData.RefreshCurrentDataFromFlags(behParam.flags);

        ResetValues();

        // This subscription is removed again in DisableBehavior.
        damageReceiver.OnReceiveHit += OnReceiveHit;

        // Adds a global cooldown equal to endTime to the combat handler, for example 5 seconds
        // with the defaults, which covers the counter window.
        if(allData.CurrentData.hasEndTime && allData.CurrentData.disableDecisionList)
        {
            combatHandler.AddGlobalCooldown(allData.CurrentData.endTime);
        }
    }

    protected override void DisableBehavior()
    {
        damageReceiver.OnReceiveHit -= OnReceiveHit;
        ResetValues();
    }

    public void OnUpdate()
    {
        if (IsActive)
        {
            elapsedTime += Time.deltaTime;
            CheckTime();
        }
    }

    private void OnReceiveHit(FightCollider atkCollider)
    {
        // Hits on a dead character are ignored entirely.
        if (damageReceiver.healthManager.IsDead)
            return;
        // An empty condition list accepts every hit, because CheckConditions returns true when
        // nothing fails.
        if (CheckIsValidConditions(atkCollider))
        {
            NbTimesHitted++;
            TotalReceivedDamages += damageReceiver.LastReceivedDamage;
        }

        // Launch conditions run after counting, so hit-count and total-damage conditions see the
        // current hit. For example, a launch list holding only a hit-times condition with
        // threshold 4 triggers the counter on the fourth valid hit.
        if (CheckLaunchCounterAttackConditions(atkCollider))
        {
            LaunchCounterAttack();
        }
    }

    private void CheckTime()
    {
        // Timing applies only when hasEndTime is set; otherwise only the counter limits or an
        // outside disable switch the behaviour off.
        if (allData.CurrentData.hasEndTime && elapsedTime >= allData.CurrentData.endTime)
        {
            EnableBehavior(false);
        }
    }

    private bool CheckIsValidConditions(FightCollider atkCollider)
    {
        return CheckConditions(atkCollider, allData.CurrentData.isValidReceivedAttackConditions);
    }
    private bool CheckLaunchCounterAttackConditions(FightCollider atkCollider)
    {
        return CheckConditions(atkCollider, allData.CurrentData.launchAttackConditions);
    }

    private bool CheckConditions(FightCollider atkCollider, List<CounterAttackCondition> conditions)
    {
        // Every condition must pass, and the first failure stops the check.
        foreach (var item in conditions)
        {
            if (!item.Check(this, damageReceiver, atkCollider))
                return false;
        }
        return true;
    }

    private void LaunchCounterAttack()
    {
        // Ends the current attack before starting the counter attack.
        fightComponent.OnAtkExit();

        fightComponent.PerformAttackWithWeapon(allData.CurrentData.counterAttackFlag, false, false);
        NbTimesCounterAttacked++;
        CheckNbCounterDone();
    }

    private void CheckNbCounterDone()
    {
        // In this mode, a single counter clears the hit and damage totals and then switches the
        // behaviour off.
        if(allData.CurrentData.behavior == CounterAttackBehaviorData.EBehavior.STOP_AFTER_ONE_COUNTER)
        {
            NbTimesHitted = 0;
            TotalReceivedDamages = 0;
            EnableBehavior(false);
        }
        // For example, a counterNbLimit of 2 switches the behaviour off after the second counter.
        if(allData.CurrentData.behavior == CounterAttackBehaviorData.EBehavior.STOP_AFTER_X_COUNTER &&
            NbTimesCounterAttacked >= allData.CurrentData.counterNbLimit)
        {
            EnableBehavior(false);
        }
    }

    /// <summary>
    /// Lets flag changes switch the data while the behaviour is active, without resetting the
    /// counters or the hit subscription.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    protected override void LinkAllDependencies()
    {
        // Unset references are searched for from the root of the controller's hierarchy.
        if (damageReceiver == null)
            damageReceiver = controller.transform.root.GetComponentInChildren<DamageReceiver>();
        if (fightComponent == null)
            fightComponent = controller.transform.root.GetComponentInChildren<ClassicFightComponent>();
        if (combatHandler == null)
            combatHandler = controller.transform.root.GetComponentInChildren<GenericCombatBehaviorHandler>();
    }
}
