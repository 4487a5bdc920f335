/*
 * Damages the first spawned player, either at once or after timer seconds through
 * MagicUtility.RunAfter. damageTargetType chooses which player component is tried first. The other
 * component serves as a fallback when the preferred one is missing, and when neither exists
 * nothing happens. GetValueAsString exposes the damage rounded to a whole number for display.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class ApplyDamageToPlayerAction : GameAction, IGameActionWithValue
{
    public enum EMakeDamageType
    {
        DAMAGE_RECEIVER,
        HEALTH_MANAGER
    }

    public float damage = 10;
    public float timer = 0f;
    public bool ignoreStatus = false;
    public EMakeDamageType damageTargetType;

    public override void Action( MonoBehaviour actionCaller )
    {
        // The comparison is exact: only a timer of exactly 0 applies damage synchronously, and any
        // other value is scheduled through RunAfter.
        if ( timer == 0f )
        {
            MakeDamage( actionCaller );
        }
        else
        {
            // The player is looked up when the delayed call runs, not when Action is called.
            MagicUtility.RunAfter( () => MakeDamage( actionCaller ), timer, false );
        }
    }


    public string GetValueAsString()
    {
        // "F0" rounds to no decimals, so 12.6 is shown as "13".
        return damage.ToString( "F0" );
    }


    private void MakeDamage( MonoBehaviour actionCaller )
    {
        DamageReceiver dr = null;
        FightComponent fc = null;
        ClassicHealthManager hm = null;
        // When no player exists, all three lookups leave their variables null and MakeDamage does
        // nothing.
        PlayerSpawner.GetFirstPlayer()?.controller.TryGetSpecificBehavior( out dr );
        PlayerSpawner.GetFirstPlayer()?.controller.TryGetSpecificBehavior( out fc );
        PlayerSpawner.GetFirstPlayer()?.controller.TryGetSpecificBehavior( out hm );
        if ( damageTargetType == EMakeDamageType.DAMAGE_RECEIVER )
        {
            if ( dr != null )
            {
                DamageOnDamageReceiver( dr, fc );
            }
            else if ( hm != null )
            {
                DamageOnHealthManager( hm );
            }
        }
        else if ( damageTargetType == EMakeDamageType.HEALTH_MANAGER )
        {
            if ( hm != null )
            {
                DamageOnHealthManager( hm );
            }
            else if ( dr != null )
            {
                DamageOnDamageReceiver( dr, fc );
            }
        }
    }


    private void DamageOnDamageReceiver( DamageReceiver dmgReceiver, FightComponent fightComponent )
    {
        dmgReceiver.OnTouch( fightComponent?.fightCol, damage, default, fightComponent, fightComponent?.fightCol.allData.CurrentData, true, false, ignoreStatus );
    }


    private void DamageOnHealthManager( ClassicHealthManager healthManager )
    {
        healthManager?.ApplyDamage( damage, false, healthManager.controller );
    }
}
