/*
 * Base for actions that enable or disable an ActivableMagicBehavior on a controller, where the
 * behavior type is given by the string activableType. Each Action overload first resolves that
 * string to a Type, then asks the subclass for an EnableParam. It then picks the controller from
 * target and the overload, and calls EnableBehavior(enable, param) on that controller's matching
 * behavior. Subclasses provide only the CreateEnableParam overloads. GetAllActivableMagicBehavior
 * lists the type names that FillActivableBehaviorType can look up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public abstract class EnableActivableBehaviorAction : OnHitAction
{
    public enum ETarget
    {
        SELF,
        TARGET
    }

    /// <summary>
    /// Activer / Désactiver le comportement
    /// </summary>
    public bool enable = true;
    /// <summary>
    /// Sur qui appliquer l'effet contre / para / etc
    /// </summary>
    public ETarget target = ETarget.SELF;
    /// <summary>
    /// Le type du comportement à activer/désactiver
    /// </summary>
    public string activableType;

    /// <summary>
    /// This cache is filled on the first successful lookup and never reset, so changing
    /// activableType later has no effect on the same instance.
    /// </summary>
    private Type activableTypeBehavior;

    protected abstract ActivableMagicBehavior.EnableParam CreateEnableParam(MagicCustomController receiver, MagicCustomController giver);
    protected abstract ActivableMagicBehavior.EnableParam CreateEnableParam(DamageReceiver receiver, FightComponent atkCpt, ContactPoint2D collision2D);

    public override void Action(MonoBehaviour actionCaller)
    {
        FillActivableBehaviorType();
        var actionCallerMagicB = actionCaller as MagicBehavior;
        if(actionCallerMagicB != null)
        {
            // The single-caller path ignores target and always acts on the caller's controller. It
            // passes null as the giver to CreateEnableParam.
            var param = CreateEnableParam(actionCallerMagicB.controller, null);
            // This returns early when the controller lacks the behavior, and EnableBehavior then
            // repeats the same lookup.
            ActivableMagicBehavior activableBehaviorToAction = actionCallerMagicB.controller.TryGetSpecificBehavior(activableTypeBehavior) as ActivableMagicBehavior;
            if(activableBehaviorToAction == null)
                return;
            EnableBehavior(activableBehaviorToAction.controller, param);
        }
    }

    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        FillActivableBehaviorType();
        var receiverMagicBehavior = receiver as MagicBehavior;
        if(receiverMagicBehavior != null)
        {
            var giverMagicBehavior = giver as MagicBehavior;
            if(giverMagicBehavior != null)
            {
                var param = CreateEnableParam(receiverMagicBehavior.controller, giverMagicBehavior.controller);
                // SELF acts on the giver and TARGET on the receiver. Both must be MagicBehavior,
                // or nothing happens.
                if(target == ETarget.SELF)
                {
                    EnableBehavior(giverMagicBehavior.controller, param);
                }
                else if(target == ETarget.TARGET)
                {
                    EnableBehavior(receiverMagicBehavior.controller, param);
                }
            }
        }
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        FillActivableBehaviorType();
        var param = CreateEnableParam(receiver, atkCpt, collision2D);
        // SELF acts on the attacker's controller (atkCpt) and TARGET on the receiver's.
        if(target == ETarget.SELF)
        {
            EnableBehavior(atkCpt.controller, param);
        }
        else if(target == ETarget.TARGET)
        {
            EnableBehavior(receiver.controller, param);
        }
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker,
       ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver, atkCpt, originalAttacker, collision2D);
    }

    public override void Action(Vector2 direction)
    {
    }

    private void EnableBehavior(MagicCustomController controller, ActivableMagicBehavior.EnableParam param)
    {
        // When the controller has no behavior of the resolved type, the cast gives null and
        // nothing is toggled.
        var activableBehaviorToAction = controller.TryGetSpecificBehavior(activableTypeBehavior) as ActivableMagicBehavior;
        if(activableBehaviorToAction == null)
            return;
        activableBehaviorToAction.EnableBehavior(enable, param);
    }

    public string[] GetAllActivableMagicBehavior()
    {
        List<string> allType = new List<string>();
        // Every loaded assembly is scanned on each call.
        foreach (var domainAssemblies in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Abstract types matched by IsAssignableFrom are skipped. Type.ToString gives the full
            // name, which is the form Assembly.GetType takes below.
            foreach (var type in domainAssemblies.GetTypes().Where(T => typeof(ActivableMagicBehavior).IsAssignableFrom(T)))
            {
                if(type.IsAbstract)
                    continue;
                allType.Add(type.ToString());
            }
        }
        return allType.ToArray();
    }

    private void FillActivableBehaviorType()
    {
        // When the name matches no type, the cache stays null and the search is retried on every
        // call.
        if (activableType != null && activableTypeBehavior == null)
        {
            foreach (var domainAssemblies in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = domainAssemblies.GetType(activableType);
                if (type != null)
                {
                    activableTypeBehavior = type;
                    break;
                }
            }
        }
    }
}
