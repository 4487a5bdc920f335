/*
 * Rotates the projectile about Z and keeps straight-line movement pointing along the new facing,
 * which is the transform's right axis. In instant mode a single run applies the whole turn.
 * Otherwise the first run records the starting orientation, and later runs interpolate from it
 * over rotateTime, measured by TimeSinceExecution.
 */
using Magic.GameplayT;
using UnityEngine;

public class OrientationProjectileModifier : ProjectileModifier
{
	protected OrientationProjectileModifierData Data => base.Data as OrientationProjectileModifierData;
	private float beginAngle;
	private Vector3 beginDirection = Vector3.zero;
	private bool hasBegun;
	public OrientationProjectileModifier(ProjectileBehavior behavior, ProjectileModifierData modifierData) : base(behavior, modifierData)
	{ }
	protected override void Execute(float deltaTime)
	{
		// In instant mode, ANGLE adds to the current rotation on every run, while ROTATE_TO_DIR
		// sets an absolute angle.
		if (Data.rotateInstant)
		{
			switch (Data.behavior)
			{
				case OrientationProjectileModifierData.EBehavior.ANGLE:
					LinkedProjBehavior.controller.Transform.Rotate(Vector3.forward, Data.rotateAngle);
					break;
				case OrientationProjectileModifierData.EBehavior.ROTATE_TO_DIR:
				{
					float zAngle = Vector3.SignedAngle(Vector3.right, Data.orientationDirection, Vector3.forward);
					Vector3 rot = LinkedProjBehavior.controller.Transform.eulerAngles;
					rot.z = zAngle;
					LinkedProjBehavior.controller.Transform.eulerAngles = rot;
					break;
				}
			}
			ChangeDirectionInMovementBehavior(LinkedProjBehavior.controller.Transform.right);
			return;
		}
		Vector3 curRot = LinkedProjBehavior.controller.Transform.rotation.eulerAngles;
		float topZ = curRot.z;
		switch (Data.behavior)
		{
			case OrientationProjectileModifierData.EBehavior.ANGLE:
				// The start is captured only once, so every later step interpolates from the same
				// origin and does not compound.
				if (!hasBegun)
				{
					beginAngle = curRot.z;
					hasBegun = true;
				}
				// Once rotateTime has passed, topZ keeps the current z, so the rotation holds at
				// its last value. Example: beginAngle 30, rotateAngle 90, rotateTime 1, elapsed
				// 0.5 gives z = 75.
				if (TimeSinceExecution <= Data.rotateTime)
				{
					topZ = Mathf.Lerp(beginAngle, beginAngle + Data.rotateAngle, TimeSinceExecution / Data.rotateTime);
				}
				break;
			case OrientationProjectileModifierData.EBehavior.ROTATE_TO_DIR:
				if (!hasBegun)
				{
					beginDirection = LinkedProjBehavior.controller.Transform.right.normalized;
					hasBegun = true;
				}
				if (TimeSinceExecution <= Data.rotateTime)
				{
					// The direction vectors, not the angles, are interpolated: halfway from (1,0)
					// to (0,1) gives (0.5,0.5), which is 45 degrees.
					Vector3 dirUsed = Vector2.Lerp(beginDirection, Data.orientationDirection.normalized, TimeSinceExecution / Data.rotateTime);
					topZ = Vector3.SignedAngle(Vector3.right, dirUsed, Vector3.forward);
				}
				break;
		}
		curRot.z = topZ;
		LinkedProjBehavior.controller.Transform.eulerAngles = curRot;
		ChangeDirectionInMovementBehavior(LinkedProjBehavior.controller.Transform.right);
	}

	protected void ChangeDirectionInMovementBehavior(Vector2 direction)
	{
		LinkedProjBehavior.controller.TryGetSpecificBehavior(out BaseControllerMovement moveToChange);
		if (moveToChange is OneDirectionMovementBehavior move)
		{
			move.ChangeDirection(direction.normalized);
		}
	}
}
