/*
 * Game run event for a deflected projectile, carrying only its integer value.
 */
using Magic.Gameplay.GameRunEvents;

public class DeflectProjectileGameRunEvent : GameRunEvent
{
    public DeflectProjectileGameRunEvent(int value) : base(value)
    {
    }
}
