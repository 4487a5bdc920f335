/*
 * Filter for damage events that combines giver, receiver, damage, weapon and origin checks; all of
 * them must pass.
 */
using MagicLibrary;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class InflictedDamageGameRunEventFilterData : GameRunEventFilterData
    {
        public enum EDamageCheck
        {
            INFERIOR,
            SUPERIOR,
            EQUALS
        }

        public EDamageCheck damageCheck = EDamageCheck.SUPERIOR;
        public bool filterByDamage;
        /// <summary>
        /// Compared with the float damage, and only when filterByDamage is set.
        /// </summary>
        public int damageLimit;

        public CheckControllerParams giverControllerCheck = new CheckControllerParams();
        public CheckControllerParams receiverControllerCheck = new CheckControllerParams();

        public CheckFlag weaponUsedCheck = new CheckFlag();
        public CheckOriginAsStatus checkOriginIsStatus = new CheckOriginAsStatus();

        protected override System.Type EventType => typeof(InflictedDamageGameRunEvent);

        /// <summary>
        /// Events of other types are logged and rejected. The checks run in the order written and
        /// stop at the first failure, so the later checks are not evaluated.
        /// </summary>
        public override bool IsEventValid(GameRunEvent evt)
        {
            InflictedDamageGameRunEvent target = evt as InflictedDamageGameRunEvent;

            if (target == null)
            {
                MagicDebug.DebugLogError($"Can't call {nameof(IsEventValid)} with a non InflictedDamage event !");
                return false;
            }

            return  giverControllerCheck.IsValid(target.giverType, target.giverTags) &&
                    receiverControllerCheck.IsValid(target.receiverType, target.receiverTags) &&
                    FilterDamage(target) &&
                    weaponUsedCheck.IsValid(target.usedWeapon) &&
                    checkOriginIsStatus.IsValid(target.source);
        }

        /// <summary>
        /// Bounds are inclusive. With limit 10, damage 10 passes all three modes, 9.5 passes only
        /// INFERIOR and 10.5 passes only SUPERIOR. EQUALS needs exact equality, so 10.2 fails. With
        /// filtering disabled, any damage is accepted.
        /// </summary>
        private bool FilterDamage(InflictedDamageGameRunEvent evt)
        {
            bool valid = true;
            
            if (filterByDamage)
            {
                switch (damageCheck)
                {
                    case EDamageCheck.EQUALS:
                        valid = evt.damages == damageLimit;
                        break;
                    case EDamageCheck.INFERIOR:
                        valid = evt.damages <= damageLimit;
                        break;
                    case EDamageCheck.SUPERIOR:
                        valid = evt.damages >= damageLimit;
                        break;
                }
            }

            return valid;
        }
    }
}
