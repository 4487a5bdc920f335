/*
 * A projectile that, on init, makes its orbit movement follow the attacker's movement controller
 * and start from its current angle around it.
 */
using UnityEngine;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class OrbitControllerProjectileBehavior : ProjectileBehavior
{
    public OrbitControllerMovementBehavior rotateAround;
    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);
        // Without an orbit movement only the base init runs. LinkAllDependencies looks the orbit
        // movement up among the controller's children.
        if (rotateAround)
        {
            rotateAround.SetControllerToFollow(attacker.move);
            rotateAround.InitRotate();
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (rotateAround == null)
        {
            rotateAround = controller.GetComponentInChildren<OrbitControllerMovementBehavior>();
        }
    }
}
