/*
 * Compares the life ratio of either the current target or the owner against a set threshold. Init
 * caches the owner's health manager once. CheckHealth looks up the target's manager again only
 * when the target changes, then CheckControllerHealth applies the Under, Over or Equal test.
 * CanBeDoneNow and CouldBeDoneInFuture give the same answer.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public class HealthConditionData : GenericCombatDecisionConditionData
{
    public class HealthConditionTempData : ConditionTempData
    {
        public ClassicHealthManager targetHealth;
        public ClassicHealthManager ownerHealth;
        public MagicCustomController currentTarget;
    }

    public enum CheckType{ Under, Over, Equal }

    public enum TargetType
    {
        Target,
        Me
    }

    public TargetType target;
    public CheckType check;

    /// <summary>
    /// Threshold from 0 to 1, compared with the manager's LifeRatio.
    /// </summary>
    [Range(0,1)]
    public float lifeRatio;
    public override Type TempDataType
    {
        get
        {
            return typeof(HealthConditionTempData);
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is HealthConditionTempData))
        {
            return;
        }

        HealthConditionTempData healthData = (data as HealthConditionTempData);       
        owner.TryGetSpecificBehavior(ref healthData.ownerHealth);
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        return CouldBeDoneInFuture(data, target);
    }

    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is HealthConditionTempData))
        {
            return false;
        }
        HealthConditionTempData healthData = (data as HealthConditionTempData);

        
        return CheckHealth(healthData, target);
    }

    public bool CheckHealth(HealthConditionTempData healthData, MagicCustomController target)
    {
        // The target's manager is refreshed here even when the check is about the owner.
        if (healthData.currentTarget == null || healthData.targetHealth == null || healthData.currentTarget != target)
        {
            healthData.currentTarget = target;
            target.TryGetSpecificBehavior(ref healthData.targetHealth);
        }

        switch (this.target)
        {
            case TargetType.Target: return CheckControllerHealth(healthData.targetHealth);
            case TargetType.Me: return CheckControllerHealth(healthData.ownerHealth);
            default:
                return false;
        }
    }

    private bool CheckControllerHealth(ClassicHealthManager health)
    {
        switch (this.check)
        {
            // Under and Over both include the threshold: with lifeRatio 0.3, a LifeRatio of
            // exactly 0.3 passes either test.
            case CheckType.Under: return health.LifeRatio <= this.lifeRatio;
            case CheckType.Over: return health.LifeRatio >= this.lifeRatio;
            // Equal compares the two floats exactly.
            case CheckType.Equal: return health.LifeRatio == this.lifeRatio;
            default:
                return false;
        }
    }

    public override bool Choose(ConditionTempData data)
    {
        return true;
    }
}
