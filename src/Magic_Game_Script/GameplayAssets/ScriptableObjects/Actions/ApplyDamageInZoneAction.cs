/*
 * Shared damage routine for zone actions. The collider overload finds the target's DamageReceiver
 * among its parents and skips pairs that FightColliderIgnoreManager excludes. The receiver
 * overload works out the damage and checks blocking, cooldown and eligibility, then calls OnTouch
 * and runs the matching action groups. Any exception in the collider path is caught and discarded,
 * so that target is simply not damaged.
 */
using UnityEngine;

public abstract class ApplyDamageInZoneAction : GameAction
{
    public FightColliderData fightData;

    /// <summary>
    /// An overriddenDamage of -1 means no override and leaves the computed damage in place.
    /// </summary>
    protected void ApplyDamage(FightComponent atkFightComp, FightCollider atkFightCollider, Collider2D targetCollider, float overriddenDamage = -1f)
    {
        if (targetCollider)
        {
            DamageReceiver dmgR = targetCollider.GetComponentInParent<DamageReceiver>();
            try
            {
                if (!FightColliderIgnoreManager.ShouldIgnore(atkFightCollider.CurrentColType, dmgR.CurrentColliderType))
                    ApplyDamage(atkFightComp, atkFightCollider, dmgR, overriddenDamage);
            }
            catch (System.Exception)
            {
            }
        }
    }

    protected void ApplyDamage(FightComponent atkFightComp, FightCollider atkFightCollider, DamageReceiver dmgR, float overriddenDamage = -1f)
    {
        if (fightData == null)
            return;

        // Dead targets are skipped, so later zone hits do not run kill or damage groups on them
        // again.
        if (!dmgR || (dmgR.healthManager && dmgR.healthManager.IsDead))
            return;

        // The base value comes from fightData's override if enabled, else the component's fight
        // collider without override, else GetCurrentDamage(null). Any overriddenDamage other than
        // -1 replaces it, e.g. 12 from a handle beats fightData's 5.
        float damage = 0;
        if (fightData.overrideDamageFromFightComponent)
        {
            damage = fightData.overridedDamageValue;
        }
        else if (atkFightComp.fightCol)
        {
            damage = atkFightComp.fightCol.CurrentDamageNoOverride;
        }
        else
            damage = atkFightComp.GetCurrentDamage(null);

        if (overriddenDamage != -1)
            damage = overriddenDamage;

        // A null atkFightCollider skips both the cooldown list and CanApplyDamage, so neither
        // limits the hit.
        if (dmgR && !dmgR.Blocked())
        {
            if (!atkFightCollider || !atkFightCollider.InAdditionnalCooldownList(dmgR))
            {
                if (!atkFightCollider || dmgR.CanApplyDamage(atkFightCollider, fightData))
                {
                    // Zone damage has no physical contact, so a default ContactPoint2D goes to
                    // OnTouch and every action group.
                    ContactPoint2D fakeContactPoint = new ContactPoint2D();

                    bool dealtDamages = dmgR.OnTouch(atkFightCollider, damage, fakeContactPoint, atkFightComp, fightData);

                    // Registers this receiver for fightData.cooldownOnSameEnemy, which the
                    // InAdditionnalCooldownList check above reads on later calls.
                    if (atkFightCollider)
                        atkFightCollider.AddAdditionnalToCheck(dmgR, fightData.cooldownOnSameEnemy);

                    // Read after OnTouch so it reflects the result of this hit.
                    bool killedEnemy = dmgR.healthManager && dmgR.healthManager.IsDead;
                    // When OnTouch returns true, groups run only if the target is now dead. When
                    // it returns false, the apply-damage groups run, with the component's override
                    // group used in place of fightData's default.
                    if (dealtDamages)
                    {
                        if (killedEnemy)
                        {
                            // The controller passed along is the fight collider's when one exists,
                            // otherwise the fight component's.
                            if (atkFightComp && atkFightComp.AdditionnalOnKillGroup)
                                atkFightComp.AdditionnalOnKillGroup.OnTouch(dmgR, atkFightComp,  atkFightCollider!= null? atkFightCollider.controller:atkFightComp.controller, fakeContactPoint);
                            fightData.onKillActionGroup.OnTouch(dmgR, atkFightComp, atkFightCollider != null ? atkFightCollider.controller : atkFightComp.controller, fakeContactPoint);
                        }
                    }
                    else
                    {
                        if (atkFightComp && atkFightComp.OverrideOnApplyDamageGroup != null)
                            atkFightComp.OverrideOnApplyDamageGroup.OnTouch(dmgR, atkFightComp, atkFightCollider != null ? atkFightCollider.controller : atkFightComp.controller, fakeContactPoint);
                        else
                            fightData.onApplyDamageActionGroup.OnTouch(dmgR, atkFightComp, atkFightCollider != null ? atkFightCollider.controller : atkFightComp.controller, fakeContactPoint);

                        if (atkFightComp && atkFightComp.AdditionnalOnApplyDamageGroup)
                            atkFightComp.AdditionnalOnApplyDamageGroup.OnTouch(dmgR, atkFightComp, atkFightCollider != null ? atkFightCollider.controller : atkFightComp.controller, fakeContactPoint);

                        atkFightComp?.AdditionnalOnApplyDamageActions?.Execute(atkFightCollider, dmgR, atkFightComp, atkFightCollider != null ? atkFightCollider.controller : atkFightComp.controller, fakeContactPoint, atkFightCollider, null);
                    }
                }
            }
        }
    }
}
