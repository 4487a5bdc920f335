/*
 * Heals a controller that has a GenericControllerHealthManager, either by a percentage of its
 * current max life or by a flat amount, and can restore permanent damage instead of health.
 */
using UnityEngine;

public class AddLifeAction : PlayerDataAction, IGameActionWithValue
{
    public bool ratio = true;
    [Range(0, 100)]
    public int lifeGain = 50;
    public int lifeGainValue = 5;
    public bool healthPermananentDamage = false;

    public override void Apply(MagicCustomController controller)
    {
        if (controller.TryGetSpecificBehavior(out GenericControllerHealthManager healthManager))
        {
            if (ratio)
            {
                // For example, lifeGain 50 with CurrentMaxLife 120 heals 50 / 100 × 120 = 60.
                EffectiveDoHealth(lifeGain / 100f * healthManager.CurrentMaxLife, healthManager);
            }
            else
            {
                EffectiveDoHealth(lifeGainValue, healthManager);
            }
        }
    }

    public string GetValueAsString()
    {
        // Gives "50%" in ratio mode and "5" in flat mode with the defaults.
        return (ratio ? lifeGain : lifeGainValue) + (ratio ? "%" : "");
    }

    void EffectiveDoHealth(float healthValue, GenericControllerHealthManager healthManager)
    {
        // Permanent-damage healing applies only to a ClassicHealthManager; any other manager gets
        // a normal heal.
        if (healthPermananentDamage && healthManager is ClassicHealthManager classicHealthManager)
        {
            classicHealthManager.HealPermanentDamage(healthValue);
        }

        else
        {
            healthManager.AddHealth(healthValue, source: healthManager.controller);
        }
    }
}
