using UnityEngine;

/// <summary>
/// Projectile moving along a single direction.
/// </summary>
public class SimpleProjectileBehavior : ProjectileBehavior
{
    /// <summary>
    /// The movement behavior driving the projectile.
    /// </summary>
    public OneDirectionMovementBehavior move;

    /// <summary>
    /// Initializes the projectile and gives its direction to the movement behavior.
    /// </summary>
    /// <param name="attacker">The FightComponent that shot the projectile.</param>
    /// <param name="direction">The initial direction.</param>
    /// <param name="dmg">The damage.</param>
    /// <param name="usedAtk">The used Attack.</param>
    /// <param name="weaponUsed">The used Flag.</param>
    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        // The base initialization runs first, so the fields it sets are in place before
        // orientation and movement use them.
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);
        // Orientation uses the normalized direction. A zero direction stays zero.
        CheckXScaleAndRotation(direction.normalized);
        CheckYScale(direction.normalized);
        if (move)
        {
            // The movement receives the raw direction, not the normalized one, so its length
            // reaches the movement behavior unchanged.
            move.Direction = direction;
            // Runs one movement step right away instead of waiting for the next physics step.
            move.OnFixedUpdate();
        }
    }

    /// <summary>
    /// This method is used to link all the dependencies.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // The child search runs only when no movement was assigned beforehand. It may stay null,
        // which the check in InitProjectile tolerates.
        if (move == null)
        {
            move = controller.GetComponentInChildren<OneDirectionMovementBehavior>();
        }
    }
}
