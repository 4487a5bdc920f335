using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
/// <summary>
/// Désactiver ou réactiver le comportement de contre attaque
/// </summary>
public class EnableCounterAttackAction : EnableActivableBehaviorAction
{
    /// <summary>
    /// Tableau contenant les attaques que le comportement peut contrer. Seules les attaques ayant au moins un des flags de ce tableau peuvent être contré
    /// Si le tableau est vide, toutes attaques peuvent être contré
    /// </summary>
    public List<Flag> counterAttackDataFlag = new List<Flag>();

    /// <summary>
    /// Both entry points build the same parameter from counterAttackDataFlag, so who triggered the
    /// action does not change what can be countered.
    /// </summary>
    protected override ActivableMagicBehavior.EnableParam CreateEnableParam(MagicCustomController receiver, MagicCustomController giver)
    {
        return new CounterAttackBehavior.Param(counterAttackDataFlag);
    }
    protected override ActivableMagicBehavior.EnableParam CreateEnableParam(DamageReceiver receiver, FightComponent atkCpt, ContactPoint2D collision2D)
    {
        return new CounterAttackBehavior.Param(counterAttackDataFlag);
    }
}
