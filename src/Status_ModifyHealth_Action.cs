/*
 * Game action that changes the health of the unit owning the calling StatusBehavior. It applies a
 * per-stack health delta, where positive heals and negative damages after absorption, and a
 * permanent-damage delta, then shows floating text for each. The manager and its LastCallingStatus
 * are captured at call time, so a delayed run acts on the same status. A cantBeLethal status is
 * unregistered when its change would be lethal, and when the unit dies the DamageReceiver reacts
 * and the status is unregistered.
 */
using Magic.Gameplay.GameRunEvents;
using Magic.Helpers;
using UnityEngine;
using DefaultNamespace.General;

public class Status_ModifyHealth_Action : GameAction
{
    /// <summary>
    /// Value per stack, multiplied by NbStacks when applied.
    /// </summary>
    public HandleFloat healthValueHandle = new HandleFloat(0f, "HealthValue", typeof(Status_ModifyHealth_Action));
    /// <summary>
    /// Not scaled by stacks; negative adds permanent damage and positive heals it.
    /// </summary>
    public HandleFloat permanentDamageHandle = new HandleFloat(0f, "PermanentDamageValue", typeof(Status_ModifyHealth_Action));

    public float timeDelay;
    public bool ignoreArmor;
    
    public bool displayDamageText = true;
    /// <summary>
    /// The x and y of each vector are the min and max of a random text offset; the Vector3
    /// initializers lose their z.
    /// </summary>
    public Vector2 textXOffset = new Vector3(-2, 2);
    public Vector2 textYOffset = new Vector3(1, 2);

    public bool displayIfEqualsZero;

    public bool doStatusBehEndActions = true;

    public override void Action(MonoBehaviour actionCaller)
    {
        StatusBehavior statusManager = GetStatusManager(actionCaller);
        if (statusManager == null)
        {
            MagicDebug.DebugLogError("Can't execute action from a non status behavior !",this);
            return;
        }
        
        // LastCallingStatus is read now, before any delay, so later calls on the manager do not
        // change which status is used.
        ExecuteContext context = new ExecuteContext
        {
            statusManager = statusManager,
            status = statusManager.LastCallingStatus
        };

        if (timeDelay == 0)
        {
            ModifyHealth(context);
            return;
        }

        MagicUtility.RunAfter(() => { ModifyHealth(context);}, timeDelay);
    }
    
    private void ModifyHealth(ExecuteContext context)
    {
        // Skips everything while a GameRunManager exists and says statuses should not update; with
        // no manager it continues.
        if (SingletonNoEdit<GameRunManager>.singleton
            && !SingletonNoEdit<GameRunManager>.singleton.ShouldUpdateStatus())
        {
            return;
        }
        
        ClassicHealthManager healthManager = null;
        context.statusManager.controller.TryGetSpecificBehavior(out healthManager);
        if (healthManager == null || healthManager.IsDead) return;

        // E.g. -5 per stack with 3 stacks gives -15.
        float value = healthValueHandle.GetValue(context.statusManager.controller) * context.status.NbStacks;
        float permanentDamageValue = permanentDamageHandle.GetValue(context.statusManager.controller);
        DamageReceiver damageReceiver = null;
        context.statusManager.controller.TryGetSpecificBehavior(out damageReceiver);

        if (context.status.MyStatuData != null && context.status.MyStatuData.cantBeLethal)
        {
            // If either delta would take current life to 0 or below, the status is removed; with
            // end actions on, the change is then skipped, otherwise it still applies below.
            if (value * -1 >= healthManager.CurrentLife || permanentDamageValue * -1 >= healthManager.CurrentLife)
            {
                context.statusManager.Unregister(context.status, doStatusBehEndActions);

                if (doStatusBehEndActions)
                {
                    return;
                }
            }
        }

        // Permanent damage cannot exceed current life, and a permanent heal cannot exceed the
        // missing life.
        permanentDamageValue = Mathf.Clamp(permanentDamageValue, -healthManager.CurrentLife, healthManager.CurrentMaxLife - healthManager.CurrentLife);
        // A heal is capped at max life minus permanent damage minus current life; e.g. max 100,
        // permanent 20, current 70 and +25 give +10.
        value = Mathf.Clamp(value,-healthManager.CurrentLife, healthManager.CurrentMaxLife - healthManager.CurrentPermanentDamage - healthManager.CurrentLife);
        
        if (value > 0)
        {
            healthManager.AddHealth(value, false, context.status);
        }
        else if (value < 0)
        {
            float valueToApply = Mathf.Abs(value);
            float realValue = valueToApply;
            // realValue starts at the full damage and is lowered by reference by whatever is
            // absorbed; with no receiver nothing is absorbed.
            damageReceiver?.ComputeAbsorbDamages(valueToApply, ref realValue, null, default);
            healthManager.ApplyDamage(realValue, ignoreArmor, context.status);
            // Adds the absorbed part back so the text shows the damage actually taken; e.g. -15
            // with 5 absorbed leaves value at -10.
            value += valueToApply - realValue;
        }

        if (permanentDamageValue > 0)
        {
            healthManager.HealPermanentDamage(permanentDamageValue);
        } else if (permanentDamageValue < 0)
        {
            // Passed with its negative sign, whereas ApplyDamage above gets a positive amount.
            healthManager.ApplyPermanentDamage(permanentDamageValue);
        }

        // One text per delta; zero values are hidden unless displayIfEqualsZero is set.
        DisplayHealText(damageReceiver,context,value);
        DisplayHealText(damageReceiver,context,permanentDamageValue);
        // Death handling runs only when the unit has a DamageReceiver.
        if (healthManager.IsDead && damageReceiver != null)
        {
            damageReceiver.ReactToDeath();
            if (context.statusManager)
            {
                context.statusManager.Unregister(context.status,true);
            }
        }
    }

    private void DisplayHealText(DamageReceiver dmgReceiver, ExecuteContext context, float value)
    {
        if (!SingletonMagic<GlobalStatusManager>.singleton.CanDisplayFloatingText()) return;
        // The rounded value sets the size and the color (green when positive, red otherwise); the
        // text shows its absolute value.
        int roundValue = Mathf.RoundToInt(value);
        if (dmgReceiver != null && displayDamageText)
        {
            if (displayIfEqualsZero || roundValue != 0)
            {
                Vector2 textOffset = new Vector2(Random.Range(textXOffset.x, textXOffset.y), Random.Range(textYOffset.x, textYOffset.y));
                Vector2 spawnPosition = (Vector2)context.status.Manager.transform.position + textOffset;
                string displayValue = Mathf.Abs(roundValue).ToString();
                var feedbackSetting = SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.GetFeedbackSettings(context.status.MyStatuData.statuFeedback);
                FeedbackTextSpawner.SpawnTextFeedback(
                    SingletonSerializedScriptableObject<StatusFeedbackDataList>.Instance.defaultDamageAsset,
                    spawnPosition,
                    displayValue,
                    false,
                    SingletonScriptableObject<DisplayDamageInfo>.Instance.GetSizeMultiplier(roundValue), true,
                    roundValue > 0 ? Color.green : Color.red, feedbackSetting != null && feedbackSetting.useDamageVisualModifier ? feedbackSetting.damageVisualSettings : null);
            }
        }
    }
    
    
    private StatusBehavior GetStatusManager(MonoBehaviour actionCaller)
    {
        StatusBehavior statusManager = null;
        if (actionCaller is StatusBehavior returnBehavior)
        {
            return returnBehavior;
        }

        if (actionCaller is MagicBehavior magicBeh)
        {
            magicBeh.controller.TryGetSpecificBehavior(out statusManager);
        } else if (actionCaller is MagicCustomController magicController)
        {
            magicController.TryGetSpecificBehavior(out statusManager);
        }

        return statusManager;
    }
    
    /// <summary>
    /// Manager and status captured at call time, shared by the immediate and the delayed run.
    /// </summary>
    private class ExecuteContext
    {
        public StatusBehavior statusManager;
        public GenericStatusBehavior status;
    }
}
