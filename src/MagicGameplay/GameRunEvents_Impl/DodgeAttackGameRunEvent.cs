/*
 * Event describing a dodged hit: its estimated damage, that damage as a 0-to-1 share of current
 * life, whether it could have been lethal, and whether a dash was active.
 */
namespace Magic.Gameplay.GameRunEvents
{
    public class DodgeAttackGameRunEvent : GameRunEvent
    {
        public float estimatedDamages;
        public float percentageOfCurrentLife;
        public bool couldBeLethal;
        public bool dodgeWithDash;

        public DodgeAttackGameRunEvent(int value, float estimatedDmg, float estimatedPercentageLife, bool lethal, bool dodgeWithDash) : base(value)
        {
            estimatedDamages = estimatedDmg;
            percentageOfCurrentLife = estimatedPercentageLife;
            couldBeLethal = lethal;
            this.dodgeWithDash = dodgeWithDash;
        }
    }
}
