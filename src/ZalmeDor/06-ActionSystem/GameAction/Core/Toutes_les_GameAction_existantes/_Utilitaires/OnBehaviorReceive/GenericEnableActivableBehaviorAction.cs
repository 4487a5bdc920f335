/*
 * Both CreateEnableParam overloads return a new default EnableParam, so only the base class
 * settings (enable, target, activableType) decide what this action does.
 */
using System;
using UnityEngine;

[Serializable]
public class GenericEnableActivableBehaviorAction : EnableActivableBehaviorAction
{
    protected override ActivableMagicBehavior.EnableParam CreateEnableParam(MagicCustomController receiver, MagicCustomController giver)
    {
        return new ActivableMagicBehavior.EnableParam();
    }

    protected override ActivableMagicBehavior.EnableParam CreateEnableParam(DamageReceiver receiver, FightComponent atkCpt, ContactPoint2D collision2D)
    {
        return new ActivableMagicBehavior.EnableParam();
    }
}
