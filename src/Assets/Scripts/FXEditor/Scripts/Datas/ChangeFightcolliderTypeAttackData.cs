/*
 * Holds the ColType that ChangeFightcolliderTypeAttackBehavior gives the fight collider until the
 * attack exits.
 */
using System;
using static FightColliderIgnoreManager;

public class ChangeFightcolliderTypeAttackData : AttackSubBehaviorData
{
    public ColType colType;

    public override int uniqueID => 321;

    public override Type neededBehavior => typeof(ChangeFightcolliderTypeAttackBehavior);
}
