/*
 * A projectile that faces its launch direction and keeps its y scale matched to its facing, while
 * a FollowTargetMovementBehaviour found among the controller's children does the steering.
 * InitProjectile sets the rotation, runs the base setup and stores the attacker, which the
 * boomerang subclass uses to return.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;

public class HomingProjectileBehaviour : ProjectileBehavior
{
    public FightComponent AttackerFightComp { get; set; }

    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        this.controller.Transform.rotation = Quaternion.Euler(0f, 0f, MagicGeometry.AngleFromVector2(direction.normalized, true));
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);
        this.CheckYScale(direction.normalized);
        this.AttackerFightComp = attacker;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Checked every frame because steering keeps changing the facing.
        this.CheckYScale(this.controller.Transform.right);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        bool missingMove = this.move == null;
        if (missingMove)
        {
            this.move = base.controller.GetComponentInChildren<FollowTargetMovementBehaviour>();
        }
    }

    public FollowTargetMovementBehaviour move;
}
