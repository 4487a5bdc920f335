// Data of an attack sub behavior done once, at its begin time
public abstract class OneTimeAttackSubBehaviorData : AttackSubBehaviorData
{
}
