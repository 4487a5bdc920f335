/*
 * Each run turns the projectile to face a target direction and, if it moves in one straight
 * direction, steers its movement along that direction as well. The targeting handler and the
 * source used for facing come either from the attacker that owns the fight collider or from the
 * projectile's own controller. The asset's embedded spawn modifier then works out the direction
 * from the projectile's current position.
 */
using Magic.GameplayT;
using Magic.Helpers;
using UnityEngine;

public class FaceTargetProjectileModifier : ProjectileModifier
{
	protected FaceTargetProjectileModifierData Data => base.Data as FaceTargetProjectileModifierData;
	public FaceTargetProjectileModifier(ProjectileBehavior behavior, ProjectileModifierData modifierData) : base(behavior, modifierData)
	{ }

	protected override void Execute(float deltaTime)
	{
		Vector2 targetDir = Vector2.zero;
		TargetingHandler target = null;
		MagicCustomController faceSource = null;
		if (Data.useAttackerTargetingHandler)
		{
			faceSource = LinkedProjBehavior.fightCollider.CurrentFightComponent.controller;
			LinkedProjBehavior.fightCollider.CurrentFightComponent.controller.TryGetSpecificBehavior(out target);
		}
		else
		{
			faceSource = LinkedProjBehavior.controller;
			LinkedProjBehavior.controller.TryGetSpecificBehavior(out target);
		}
		LinkedProjBehavior.controller.TryGetSpecificBehavior(out BaseControllerMovement moveToChange);
		bool hasTarget = Data.faceTargetData.GetTargetDirection(faceSource, target, ref targetDir, LinkedProjBehavior.controller.Transform.position);
		// With no target, targetDir stays zero unless GetTargetDirection writes it, so this option
		// keeps the current rotation.
		if (Data.doNotModifyIfNoTarget && !hasTarget)
		{ return; }
		// The rotation is set before the movement is changed, so the sprite and the path agree
		// within the same run.
		LinkedProjBehavior.controller.Transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(targetDir.normalized, true));
		if (moveToChange is OneDirectionMovementBehavior move)
		{
			move.ChangeDirection(targetDir.normalized);
		}
	}
}
