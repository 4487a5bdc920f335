/// <summary>
/// Base of behaviors run during an attack, with empty hooks for start, updates, exit and hits that
/// subclasses override. ShouldBeExecutedAtTime accepts data with no specific timing. Otherwise the
/// attack time must be at least beginTime and, when an end time is set, at most endTime: with begin
/// 0.2 and end 0.5, a time of 0.6 fails. RegisterOnAttackHit subscribes or unsubscribes OnAttackHit
/// once, keeping a flag so repeated calls do nothing. The fight component is looked up in the
/// controller's children when none is assigned.
/// </summary>
public abstract class GenericAttackBehavior : MagicBehavior
{
    public FightComponent fightComponent;

    private bool registeredOnAttackHit;

    public virtual bool ShouldBeExecutedAtTime(AttackSubBehaviorData data, float atkTime)
    {
        if (!data.hasSpecificTiming)
        {
            return true;
        }
        return atkTime >= data.beginTime && (!data.HasSpecificEndTime || atkTime <= data.endTime);
    }

    public virtual void OnAtkStart(AttackSubBehaviorData data, Attack atk) { }

    public virtual void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data) { }

    public virtual void OnAtkUpdateOutTiming(float atkTime, float duration, AttackSubBehaviorData data) { }

    public virtual void OnAtkFixedUpdate(float atkTime, float duration, AttackSubBehaviorData data) { }

    public virtual void OnAtkFixedUpdateOutTiming(float atkTime, float duration, AttackSubBehaviorData data) { }

    public virtual void OnAtkExit(AttackSubBehaviorData data, Flag f = null) { }

    public virtual void OnAttackHit(DamageReceiver damageReceiver, FightCollider atkCol) { }

    // Listen (or stop listening) to the hits of the fight component
    protected void RegisterOnAttackHit(bool register)
    {
        if (fightComponent == null || registeredOnAttackHit == register)
        {
            return;
        }
        registeredOnAttackHit = register;
        if (register)
        {
            fightComponent.OnAttackHitAction += OnAttackHit;
        }
        else
        {
            fightComponent.OnAttackHitAction -= OnAttackHit;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (fightComponent == null && controller != null)
        {
            fightComponent = controller.GetComponentInChildren<FightComponent>();
        }
    }
}
