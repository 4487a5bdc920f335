/*
 * Accepts an EnemyKilledGameRunEvent only when four checks all pass: the enemy's type and tags,
 * the killer's type and tags, the weapon flag, and whether the source is a status behaviour. Other
 * event types log an error and fail. Each check passes while its own switches are off, so an
 * unconfigured filter accepts every kill.
 */
using System;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class EnemyKilledGameRunEventFilterData : GameRunEventFilterData
    {
        public CheckControllerParams enemyControllerCheck = new CheckControllerParams();
        public CheckControllerParams killerControllerCheck = new CheckControllerParams();
        public CheckFlag weaponUsedCheck = new CheckFlag();
        public CheckOriginAsStatus checkOriginIsStatus = new CheckOriginAsStatus();

        protected override Type EventType => typeof(EnemyKilledGameRunEvent);

        public override bool IsEventValid(GameRunEvent evt)
        {
            EnemyKilledGameRunEvent enemyKilledGameRunEvent = evt as EnemyKilledGameRunEvent;
            
            if (enemyKilledGameRunEvent == null)
            {
                MagicDebug.DebugLogError("Can't call IsEventValid with a non EnemyKilled event !");
                return false;
            }
            
            return enemyControllerCheck.IsValid(enemyKilledGameRunEvent.receiverType, enemyKilledGameRunEvent.receiverTags) &&
                   killerControllerCheck.IsValid(enemyKilledGameRunEvent.giverType, enemyKilledGameRunEvent.giverTags) &&
                   weaponUsedCheck.IsValid(enemyKilledGameRunEvent.killedByWeaponFlag) &&
                   checkOriginIsStatus.IsValid(enemyKilledGameRunEvent.source);
        }
    }
}
