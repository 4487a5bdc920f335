/*
 * Base for creators that read an event's data from the caller's ClassicHealthManager. Subclasses
 * choose the numeric value and the source object through the two abstract hooks. FillParams writes
 * the receiver's type and tags, that value, the weapon flag and the source into its ref
 * parameters. When the caller has no health manager, every ref argument keeps the value the caller
 * set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public abstract class HealthRelatedGameRunEventCreator : GameRunEventCreator
    {
        protected abstract int GetWantedValue(ClassicHealthManager healthManager);
        protected abstract object GetWantedSource(ClassicHealthManager healthManager);
        
        protected void FillParams(ref string receiverType, ref List<string> receiverTags, ref string giverType, ref List<string> giverTags, ref int wantedValue, ref Flag fromWeapon, ref object source, MonoBehaviour actionCaller)
        {
            ClassicHealthManager healthManager = actionCaller.GetSpecificMagicBehavior<ClassicHealthManager>();

            MagicCustomController giver = null;

            if (healthManager != null)
            {
                // The giver controller comes from the same hook whose result is later stored in
                // source, so the giver and the source agree.
                giver = GameRunEventUtils.GetControllerFromUnknownSource(GetWantedSource(healthManager));
                
                receiverType = healthManager.controller.controllerType;
                receiverTags = healthManager.controller.controllerTags;
                wantedValue = GetWantedValue(healthManager);
                
                DamageReceiver damageReceiver = healthManager.controller.GetSpecificBehaviorOrNull<DamageReceiver>();
                // Status damage never reports a weapon. Otherwise the flag comes from the damage
                // receiver's last fight collider, and it is null if either of them is missing.
                fromWeapon = healthManager.LastDamageGiver is GenericStatusBehavior ? null : damageReceiver?.lastFightCollider?.WeaponUsedFlag;
                
                source = GetWantedSource(healthManager);
            }
            
            // The giver's type and tags keep the caller's defaults when no controller can be
            // resolved from the source.
            if (giver != null)
            {
                giverType = giver.controllerType;
                giverTags = giver.controllerTags;
            }
        }
    }
}
