/*
 * Accepts a DodgeAttackGameRunEvent only when both float check lists accept its damage and its
 * life share, and both boolean tests agree. Any other event, including null, fails.
 */
using System;

namespace Magic.Gameplay.GameRunEvents
{
    public class DodgeAttackGameRunEventFilterData : GameRunEventFilterData
    {
        public FloatValueCheckList damageValueCheck = new FloatValueCheckList();
        public FloatValueCheckList percentageOfLifeCheck = new FloatValueCheckList();
        public bool checkLethal;
        public bool shouldBeLethal;
        public bool checkDodgeWithDash;
        public bool shouldDodgeWithDash;

        protected override Type EventType => typeof(DodgeAttackGameRunEvent);

        public override bool IsEventValid(GameRunEvent evt)
        {
            DodgeAttackGameRunEvent dodgeAttackGameRunEvent = evt as DodgeAttackGameRunEvent;

            return dodgeAttackGameRunEvent != null && damageValueCheck.IsValid(dodgeAttackGameRunEvent.estimatedDamages) &&
                   percentageOfLifeCheck.IsValid(dodgeAttackGameRunEvent.percentageOfCurrentLife) &&
                   CheckLethal(dodgeAttackGameRunEvent.couldBeLethal) && CheckDodgeWithDash(dodgeAttackGameRunEvent.dodgeWithDash);
        }

        /// <summary>
        /// Skipped when checkLethal is off. Otherwise shouldBeLethal true accepts only lethal
        /// dodges, and false accepts only non-lethal ones.
        /// </summary>
        public bool CheckLethal(bool isLethal)
        {
            if (!checkLethal)
                return true;
            
            if (!shouldBeLethal)
                return !isLethal;

            return isLethal;
        }
        
        /// <summary>
        /// Same rule as CheckLethal, applied to the dash flag.
        /// </summary>
        public bool CheckDodgeWithDash(bool dodgeWithDash)
        {
            if (!checkDodgeWithDash)
                return true;
            
            if (!shouldDodgeWithDash)
                return !dodgeWithDash;

            return dodgeWithDash;
        }
    }
}
