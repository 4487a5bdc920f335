/*
 * Changes a projectile's base trajectory by an angle, fixed or drawn from a range. With setTo, the
 * trajectory is replaced by the direction of that angle. Otherwise the angle is added to the
 * current trajectory angle and mirrored when the spawner's sprite faces left, so the turn follows
 * facing.
 */
using Magic.Helpers;
using UnityEngine;

public class TrajectoryOffsetProjectileModifier : ProjectileSpawnModifier
{
	public bool useRandomOffset = false;

	public float angleOffset;
	public Vector2 randomAngleOffset;
	/// <summary>
	/// setTo replaces the trajectory with the angle's own direction. Mirroring does not apply in
	/// that mode; add180DegreeIfUturn still does.
	/// </summary>
	public bool setTo = false;
	public bool add180DegreeIfUturn;
	public bool doNotChangeXSign = false;

	public override void AfterInitProj(MagicCustomController ProjController)
	{
	}

	public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
	{
		var angleOffsetCalc = GetAngleOffset();

		if (setTo)
		{
			UturnHandler uturn = null;
			if (add180DegreeIfUturn && spawner.TryGetSpecificBehavior(out uturn) && uturn.GetSpriteDirection() < 0)
				angleOffsetCalc += 180;

			baseTraj = MagicGeometry.Vector2FromAngle(angleOffsetCalc);
		}
		else
		{
			UturnHandler uturn = null;
			if (spawner.TryGetSpecificBehavior(out uturn))
			{
				// A 20 degree offset becomes -20 for a left-facing sprite, and then 160 if
				// add180DegreeIfUturn is also set.
				angleOffsetCalc = uturn.GetSpriteDirection() < 0 ? -angleOffsetCalc : angleOffsetCalc;

				if (add180DegreeIfUturn && uturn.GetSpriteDirection() < 0)
					angleOffsetCalc += 180;
			}

			var result = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(baseTraj) + angleOffsetCalc);

			// With doNotChangeXSign, a result that would reverse the horizontal direction is
			// discarded and baseTraj stays as it was.
			if (!doNotChangeXSign || Mathf.Sign(result.x) == Mathf.Sign(baseTraj.x))
				baseTraj = result;
		}
	}

	private float GetAngleOffset()
	{
		if (useRandomOffset)
		{
			return Random.Range(randomAngleOffset.x, randomAngleOffset.y);
		}

		return angleOffset;
	}
}
