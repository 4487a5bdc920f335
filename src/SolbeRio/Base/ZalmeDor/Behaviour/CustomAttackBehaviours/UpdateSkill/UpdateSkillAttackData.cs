/*
 * Data with no fields that selects UpdateSkillAttackBehavior, under id 26.
 */
using System;

public class UpdateSkillAttackData : AttackSubBehaviorData
{
    public override int uniqueID => 26;

    public override Type neededBehavior => typeof(UpdateSkillAttackBehavior);

}
