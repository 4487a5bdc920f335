/*
 * Damages the caller's own controller, which is resolved from either a MagicBehavior or a
 * MagicCustomController. A DamageReceiver is preferred: when one exists, the hit goes through
 * OnTouch with the controller's own FightComponent as attacker, and the method returns. Only when
 * no DamageReceiver is found does it fall back to ClassicHealthManager.ApplyDamage. Callers of any
 * other type receive no damage.
 */
using System;
using UnityEngine;

[Serializable]
/// <summary>
/// Inflige du dégâts au controller lui même
/// /!\ Ne fonctionne pas avec les activateurs smac pour le moment
/// </summary>
public class ApplyDamageSelfAction : GameAction
{
    public float damage = 10;

    public override void Action( MonoBehaviour actionCaller )
    {
        if ( actionCaller == null )
            return;

        DamageReceiver damageReceiver = null;
        FightComponent fightComponent = null;

        if ( actionCaller is MagicBehavior magicBehaviorTmp )
        {
            magicBehaviorTmp.controller.TryGetSpecificBehavior<DamageReceiver>( out damageReceiver );
            magicBehaviorTmp.controller.TryGetSpecificBehavior<FightComponent>( out fightComponent );
        }
        else if ( actionCaller is MagicCustomController controller )
        {
            controller.TryGetSpecificBehavior<DamageReceiver>( out damageReceiver );
            controller.TryGetSpecificBehavior<FightComponent>( out fightComponent );
        }

        if ( damageReceiver )
        {
            // When no FightComponent is found, the collider and data arguments are passed as null.
            damageReceiver.OnTouch( fightComponent?.fightCol, damage, default, fightComponent, fightComponent?.fightCol.allData.CurrentData, true );
            return;
        }

        ClassicHealthManager healthManager = null;

        if ( actionCaller is MagicBehavior magicBehaviorTmp2 )
        {
            magicBehaviorTmp2.controller.TryGetSpecificBehavior<ClassicHealthManager>( out healthManager );
        }
        else if ( actionCaller is MagicCustomController controller2 )
        {
            controller2.TryGetSpecificBehavior<ClassicHealthManager>( out healthManager );
        }

        if ( healthManager )
        {
            // The health manager's own controller is passed as the source of the damage.
            healthManager.ApplyDamage( damage, false, healthManager.controller );
        }
    }
}
