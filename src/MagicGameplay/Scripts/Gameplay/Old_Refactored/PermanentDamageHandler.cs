/*
 * Turns incoming hits into permanent damage on a health manager. While enabled it listens to the
 * receiver's OnReceiveHit. For each hit it first looks for a projectile amount on the hitting
 * collider's controller. Failing that, it looks for an attack amount on the controller of the
 * collider's current fight component. At most one amount is applied per hit.
 */
using UnityEngine;

public class PermanentDamageHandler : MagicBehavior, IOnEnable, IOnDisable
{
    public DamageReceiver reciver;
    public ClassicHealthManager healthManager;
    public void OnEnableBehavior()
    {
        // Paired with the removal in OnDisableBehavior, so a disabled handler stops applying
        // damage.
        reciver.OnReceiveHit += OnDamageReceive;
    }

    public void OnDisableBehavior()
    {
        reciver.OnReceiveHit -= OnDamageReceive;
    }

    private void OnDamageReceive(FightCollider fightCol)
    {
        if (fightCol == null) return;
        
        PermanentDamageOnProjectile permanentDamageOnProjectile = null;
        // A non-zero projectile amount wins, and the return skips the attack check, so one hit
        // never applies both.
        if (fightCol.controller.TryGetSpecificBehavior(out permanentDamageOnProjectile) &&
            permanentDamageOnProjectile.PermanentDamageAmount != 0)
        {
            healthManager.ApplyPermanentDamage(permanentDamageOnProjectile.PermanentDamageAmount);
            return;
        }


        AddPermanentDamageBehaviour permanentDamageOnAttack = null;

        if (fightCol.CurrentFightComponent && fightCol.CurrentFightComponent.controller.TryGetSpecificBehavior(out permanentDamageOnAttack) &&
            permanentDamageOnAttack.PermanentDamageFromAtk != 0)
        {
            healthManager.ApplyPermanentDamage(permanentDamageOnAttack.PermanentDamageFromAtk);
            return;
        }
    }

    protected override void LinkAllDependencies()
    {
        // Inspector-set fields are kept; otherwise the first match anywhere under the root object
        // is used.
        if (reciver == null)
        {
            reciver = transform.root.GetComponentInChildren<DamageReceiver>();
        }

        if (healthManager == null)
        {
            healthManager = transform.root.GetComponentInChildren<ClassicHealthManager>();
        }
    }
}
