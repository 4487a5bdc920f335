/*
 * Configures how much health a lifesteal attack restores, and GetLifesteal computes it. In percent
 * mode the handle's value is read as a percentage of either the damage just dealt or the caster's
 * maximum life. Otherwise a fixed amount is returned. OnRefactorization migrates the deprecated
 * launchAtStart and timeOffset fields into the base timing.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

public class LifestealAttackData : AttackSubBehaviorData, IRefactorizationCallback
{
    public override int uniqueID => 278;
    public override Type neededBehavior => typeof(LifestealAttackBehaviour);
    
    public bool usePercent = true;
    [ShowIf(nameof(usePercent))]
    public HandleFloat healPercent = new HandleFloat(0.2f, "Lifesteal Percent", typeof(LifestealAttackData));
    
    ///Else
    [HideIf(nameof(usePercent))]
    public HandleFloat fixedHealing = new HandleFloat(10, "Lifesteal Fixed", typeof(LifestealAttackData));

    public EBehaviour lifeStealFrom;
    
    //Deprecated
    [Deprecated("2023/10/03 - The attack behavior should handle that", true)]
    public bool launchAtStart = true;
    [Deprecated("2023/10/03 - The attack behavior should handle that", true)]
    [ShowIf(nameof(launchAtStart))]
    public float timeOffset = 1.5f;
    
    public float GetLifesteal(float damage, MagicCustomController caster)
    {
        if (usePercent)
        {
            // The value is a percentage, so 20 becomes 0.2 and 50 damage heals 10.
            float percentDecimal = healPercent.GetValue(caster) / 100;
            switch (lifeStealFrom)
            {
                case EBehaviour.DAMAGE:
                    return damage * percentDecimal;
                case EBehaviour.MAX_HP:
                    caster.TryGetSpecificBehavior(out ClassicHealthManager healthManager);
                    return healthManager.CurrentMaxLife * percentDecimal;
                // Any other source heals nothing.
                default:
                    return 0;
            }
        }
        return fixedHealing.GetValue(caster);
    }
    
    #region Refactorization
    
    public void OnRefactorization()
    {
        // Only a delayed launch with a positive offset becomes a specific timing. The default
        // settings (launchAtStart true) change nothing.
        if (!launchAtStart && timeOffset > 0)
        {
            hasSpecificTiming = true;
            beginTime = timeOffset;
        }
    }

    #endregion
    
    [System.Serializable]
    public enum EBehaviour
    {
        DAMAGE,
        MAX_HP
    }
}
