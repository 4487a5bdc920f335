/*
 * Heals the attacker whenever its attack lands. OnAtkStart stores the data and calls
 * RegisterOnAttackHit(true) right away when there is no delayed timing. OnAtkUpdate keeps calling
 * it with true, while the out-of-timing fixed update and OnAtkExit call it with false. OnAttackHit
 * asks the data for the amount, based on the receiver's last damage.
 */
using Magic.Helpers;
using UnityEngine;

public class LifestealAttackBehaviour : GenericAttackBehavior
{
    public ClassicHealthManager healthManager = null;

    bool isRegistered = false;

    private LifestealAttackData CurrentData { get; set; }

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);

        isRegistered = false;
        CurrentData = data as LifestealAttackData;

        // A specific timing with beginTime 0 counts as starting immediately, just like having no
        // specific timing.
        if (!CurrentData.hasSpecificTiming || CurrentData.beginTime == 0)
        {
            RegisterOnAttackHit(true);
        }
    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);

        RegisterOnAttackHit(true);
    }
    
    public override void OnAtkFixedUpdateOutTiming(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkFixedUpdateOutTiming(atkTime, duration, data);
        
        RegisterOnAttackHit(false);
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f = null)
    {
        base.OnAtkExit(data, f);
        
        RegisterOnAttackHit(false);
        // Cleared on exit, so the next attack must store fresh data in OnAtkStart.
        CurrentData = null;
    }

    public override void OnAttackHit(DamageReceiver damageReceiver, FightCollider atkCol)
    {
        base.OnAttackHit(damageReceiver, atkCol);

        float lifesteal = CurrentData.GetLifesteal(damageReceiver.LastReceivedDamage, controller);

        if (healthManager != null)
            healthManager.AddHealth(lifesteal, false, atkCol);
        else
        {
            // Without a linked health manager, the heal goes to the health manager of the
            // controller that owns the hitting fight component, if it has one.
            ClassicHealthManager healthManager = null;
            if (atkCol.CurrentFightComponent.controller.TryGetSpecificBehavior(out healthManager))
                healthManager.AddHealth(lifesteal, false, atkCol);
        }
    }

    #region Link

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (healthManager == null)
            healthManager = controller.transform.root.GetComponentInChildren<ClassicHealthManager>();

    }
    #endregion

}
