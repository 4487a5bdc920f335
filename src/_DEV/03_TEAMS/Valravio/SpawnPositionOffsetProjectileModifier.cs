/*
 * Adjusts a projectile's spawn position before it is created. ModifyTrajectory first optionally
 * moves spawnPos onto a reference point (nearest player, a saved player position, the best target
 * or an indexed target), then adds a fixed or random offset. The offset is turned to follow the
 * base trajectory unless absolute is set, and it is dropped when a ground or wall lies between the
 * moved position and the offset one. AfterInitProj does nothing, so this modifier only affects
 * placement.
 */
using Magic.Helpers;
using UnityEngine;

public class SpawnPositionOffsetProjectileModifier : ProjectileSpawnModifier
{
	#region Fields
	/// <summary>
	/// Picks the reference point that spawnPos is snapped to; CurrentController keeps the spawn
	/// position. Each mode that needs a behavior on the spawner keeps spawnPos when that behavior
	/// is missing.
	/// </summary>
	public enum OffsetBasePosition
	{
		CurrentController = 0,
		NearestPlayer = 1,
		SavedNearestPlayer = 2,
		OnBestTarget = 3,
		SavedNearestPlayerSlots = 4,
		OnTargetNumber = 5,
		OnTargetNumberWrap = 6
	}

	public OffsetBasePosition basePosition;
	/// <summary>
	/// Choose per axis whether the reference point's x or y replaces spawnPos; with both false,
	/// only the offset applies.
	/// </summary>
	public bool useHorizontalPos = true;
	public bool useVerticalPos = true;
	public bool centerOnTarget = true;
	/// <summary>
	/// indexSlots is passed to the saved-position lookup in SavedNearestPlayerSlots; indexTarget
	/// indexes CurrentTargets in the two OnTargetNumber modes.
	/// </summary>
	public int indexSlots;
	public int indexTarget;

	/// <summary>
	/// When true, each axis of the offset is drawn from a range stored as (min, max) in
	/// horizontalOffset and verticalOffset; otherwise the fixed offset field is used.
	/// </summary>
	public bool useRandomOffset = false;
	public Vector2 horizontalOffset;
	public Vector2 verticalOffset;
	/// <summary>
	/// When true, the offset is added in world axes without being turned along the trajectory.
	/// </summary>
	public bool absolute = false;

	public Vector2 offset = Vector2.zero;
	public bool checkForWallBeforeApplyOffset = false;
	#endregion

	public override void AfterInitProj(MagicCustomController ProjController)
	{}

	public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
	{
		switch (basePosition)
		{
			case OffsetBasePosition.CurrentController:
				break;
			case OffsetBasePosition.NearestPlayer:
			{
				if (spawner.TryGetSpecificBehavior(out EnemyShootTargetManager enemyShootTargetManager))
				{
					Vector2 targetPos = enemyShootTargetManager.GetPositionOfNearestPlayer();
					// Mixes axes: with only useHorizontalPos, target (5, 2) and spawn (0, 1) give
					// (5, 1).
					spawnPos = new Vector2(useHorizontalPos ? targetPos.x : spawnPos.x, useVerticalPos ? targetPos.y : spawnPos.y);
				}

				break;
			}
			case OffsetBasePosition.SavedNearestPlayer:
			{
				if (spawner.TryGetSpecificBehavior(out EnemyShootTargetManager enemyShootTargetManager))
				{
					Vector2 targetPos = enemyShootTargetManager.GetLastSavePositionOfNearestPlayer();
					spawnPos = new Vector2(useHorizontalPos ? targetPos.x : spawnPos.x, useVerticalPos ? targetPos.y : spawnPos.y);
				}

				break;
			}
			case OffsetBasePosition.OnBestTarget:
			{
				// Needs a best target object; centerOnTarget picks its computed center over its
				// transform position.
				if (spawner.TryGetSpecificBehavior(out TargetingHandler targetingHandler) && targetingHandler.BestTarget.objectTarget != null)
				{
					Vector2 targetPos = (Vector2)(centerOnTarget
						? targetingHandler.BestTarget.GetTargetCenter()
						: targetingHandler.BestTarget.objectTarget.transform.position);
					spawnPos = new Vector2(useHorizontalPos ? targetPos.x : spawnPos.x, useVerticalPos ? targetPos.y : spawnPos.y);
				}

				break;
			}
			case OffsetBasePosition.SavedNearestPlayerSlots:
			{
				if (spawner.TryGetSpecificBehavior(out EnemyShootTargetManager enemyShootTargetManager))
				{
					Vector2 targetPos = enemyShootTargetManager.GetLastSavePositionOfNearestPlayer(indexSlots);
					spawnPos = new Vector2(useHorizontalPos ? targetPos.x : spawnPos.x, useVerticalPos ? targetPos.y : spawnPos.y);
				}
				break;
			}
			case OffsetBasePosition.OnTargetNumber:
			{
				// An indexTarget at or past the end of the list leaves spawnPos unchanged in this
				// mode.
				if (spawner.TryGetSpecificBehavior(out TargetingHandler targetingHandler) && indexTarget < targetingHandler.CurrentTargets.Count)
				{
					Vector3 targetPos = targetingHandler.CurrentTargets[indexTarget].objectTarget.transform.position;
					spawnPos = new Vector2(useHorizontalPos ? targetPos.x : spawnPos.x, useVerticalPos ? targetPos.y : spawnPos.y);
				}
				break;
			}
			case OffsetBasePosition.OnTargetNumberWrap:
			{
				if (spawner.TryGetSpecificBehavior(out TargetingHandler targetingHandler))
				{
					var determinedIndex = indexTarget;
					// Wraps the index by repeated subtraction: with 3 targets, indexTarget 7
					// becomes 4 and then 1. The Count > 0 test stops the loop when there are no
					// targets.
					while (targetingHandler.CurrentTargets.Count > 0 && determinedIndex >= targetingHandler.CurrentTargets.Count)
					{
						determinedIndex -= targetingHandler.CurrentTargets.Count;
					}
					// With an empty list this test fails and spawnPos is left as it is.
					if (determinedIndex < targetingHandler.CurrentTargets.Count)
					{
						Vector3 targetPos = targetingHandler.CurrentTargets[determinedIndex].objectTarget.transform.position;
						spawnPos = new Vector2(useHorizontalPos ? targetPos.x : spawnPos.x, useVerticalPos ? targetPos.y : spawnPos.y);
					}
				}
				break;
			}
		}

		// The offset is computed once here, so a random offset is drawn once per call and used for
		// both the wall test and the move.
		var applicatedOffset = CalculateOffset(GetOffset(), baseTraj);
		// With the check on and a PatternDetector present, a ground or wall between the two points
		// cancels the offset but keeps any snap done above.
		if (checkForWallBeforeApplyOffset)
			if (spawner.TryGetSpecificBehavior(out PatternDetector detector))
				if (detector.HasGroundOrWallBetweenTwoPoint(spawnPos, spawnPos + applicatedOffset))
					return;

		spawnPos += applicatedOffset;
	}

	/// <summary>
	/// Turns the local offset by the trajectory angle so that x runs along the shot and y across
	/// it. For leftward shots, x is mirrored before the rotation and the result negated after. If
	/// the angle is 180 degrees (straight left), offset (1, 1) becomes (-1, 1), ahead of the shot
	/// and still above it, where a plain rotation would give (-1, -1).
	/// </summary>
	private Vector2 CalculateOffset(Vector2 tempOffset, Vector2 baseTraj)
	{
		if (absolute)
		{
			return tempOffset;
		}

		var isNegative = baseTraj.x < 0;

		if (isNegative)
		{
			tempOffset.x *= -1;
		}

		var res = (Vector2)(Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(baseTraj.normalized)) * tempOffset);

		if (isNegative)
		{
			res *= -1;
		}

		return res;
	}

	/// <summary>
	/// Float Random.Range includes both ends; each Vector2 range is read as (min, max).
	/// </summary>
	private Vector2 GetOffset()
	{
		if (useRandomOffset)
		{
			return new Vector2(Random.Range(horizontalOffset.x, horizontalOffset.y),
				Random.Range(verticalOffset.x, verticalOffset.y));
		}
		return offset;
	}
}
