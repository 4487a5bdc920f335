/*
 * Data for AddBonusStunShieldBehavior, ID 22: the bonus added while the attack runs.
 */
using MagicLib;
using System;

public class AddBonusStunShieldData : AttackSubBehaviorData
{
    public float BonusStunShield = 0;
    public override Type neededBehavior => typeof(AddBonusStunShieldBehavior);
    public override int uniqueID => 22;
}
