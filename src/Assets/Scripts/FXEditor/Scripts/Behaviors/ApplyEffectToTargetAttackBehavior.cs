/*
 * Applies configured game actions, and optionally a status, to targets found by a TargetingHandler
 * while an attack runs. OnAtkStart caches the sub-behavior data and resets the applied flag,
 * applying at once if ExecuteAtStart is set; each fixed update then applies again unless
 * applyEffectOnce is set and an effect already landed. ApplyEffect collects targets with the
 * data's handler settings, then walks CurrentTargets in order (capped by numberOfTarget) or uses
 * BestTarget alone. effectData is cached at start and read by every later call, so OnAtkStart must
 * run first.
 */
using UnityEngine;

public class ApplyEffectToTargetAttackBehavior : GenericAttackBehavior
{
    /// <summary>
    /// Targeting handler use on fightComponent
    /// </summary>
    public TargetingHandler targetingHandler;

    #region privateFields

    private ApplyEffectToTargetAttackBehaviorData effectData;
    /// <summary>
    /// Only set after an effect reaches a target that has a controller, so a pass where no target
    /// has one does not use up the single application.
    /// </summary>
    private bool effectApplied = false;

    #endregion

    #region MonoBehavior

    #region AttackHandling

    #region DepretiatedAttackHandling

    #endregion

    #region difinitiveAttackHandling

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        effectApplied = false;
        // Cast with as: data of another type leaves effectData null.
        this.effectData = data as ApplyEffectToTargetAttackBehaviorData;
        if (effectData.ExecuteAtStart)
        {
            ApplyEffect();
        }
    }

    public override void OnAtkFixedUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkFixedUpdate(atkTime, duration, data);
        ApplyEffect();
    }

    #endregion

    #endregion

    #endregion

    #region Implementation

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (targetingHandler == null)
        {
            // Looked up among the controller's children only when not assigned in the inspector.
            targetingHandler = controller.GetComponentInChildren<TargetingHandler>();
        }
    }

    private void ApplyEffect()
    {
        // Don't let enemy apply effect multiple time if setting is on
        if (effectApplied && effectData.applyEffectOnce)
        {
            return;
        }
        targetingHandler.CollectTargets(effectData.handlerData);
        if (effectData.targetChose == ApplyEffectToTargetAttackBehaviorData.TargetChose.NumberOfTarget || effectData.targetChose == ApplyEffectToTargetAttackBehaviorData.TargetChose.AllTarget)
        {
            // Example: with NumberOfTarget, numberOfTarget 2 and four current targets, indices 0
            // and 1 get the effect and the loop breaks at 2; AllTarget would reach all four.
            for (int i = 0; i < targetingHandler.CurrentTargets.Count; i++)
            {
                if (effectData.targetChose == ApplyEffectToTargetAttackBehaviorData.TargetChose.NumberOfTarget && i >= effectData.numberOfTarget)
                {
                    break;
                }
                ApplyEffectToTarget(targetingHandler.CurrentTargets[i]);
            }
        }
        else
        {
            TargetingHandler.Target target = targetingHandler.BestTarget;

            ApplyEffectToTarget(target);
        }
    }

    private void ApplyEffectToTarget(TargetingHandler.Target target)
    {
        // A target without a controller is skipped and does not set effectApplied.
        if (target.controllerTarget == null)
        {
            return;
        }
        // To apply reliable game action
        StatusBehavior statusBehavior = null;
        // Case target has a status behavior
        if (target.controllerTarget.TryGetSpecificBehavior(out statusBehavior))
        {
            effectData.effects.Execute(statusBehavior);
            if (effectData.statu != null)
            {
                // The status is registered with the configured chance, after the game actions have
                // run.
                statusBehavior.RegisterEffect(effectData.statu, 0, effectData.chanceStatu.chance);
            }
        }
        // Case target is a creature
        else
        {
            // Without a StatusBehavior, the actions run on the first entry of the target's
            // allBehaviors.
            effectData.effects.Execute(target.controllerTarget.allBehaviors[0]);
        }

        if (effectData.applyEffectOnce)
        {
            effectApplied = true;
        }
    }
    #endregion
}
