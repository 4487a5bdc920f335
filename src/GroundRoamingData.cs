/*
 * Holds the settings for ground roaming: the roaming type, distance range, waiting times, speed
 * and timer overrides, and the actions run on entering, during and on leaving roaming. GetDistance
 * is the only logic, choosing a fixed or random roaming distance.
 */
using UnityEngine;
using Magic.Helpers;
using Magic;
using Rewired;

public class GroundRoamingData : GameData
{
	public GroundRoamingData.RoamingType roamingType = GroundRoamingData.RoamingType.Small;

	public enum RoamingType
	{
		WallToWall,
		Small,
		Static,
		OneBlock,
	}

	public Vector2 RoamingRange = new Vector2(0, 5);
	public float overrideDistance = 0;
	/// <summary>
	/// A positive overrideDistance wins; otherwise a random float between RoamingRange.x and
	/// RoamingRange.y, 0 to 5 by default, is returned.
	/// </summary>
	public float GetDistance(RoamingType roamingType)
	{
		if(overrideDistance > 0)
			return overrideDistance;
		return Random.Range(RoamingRange.x, RoamingRange.y);
	}

	public bool disablePlayerDetectionWhenNotRoaming = true;
	public Vector2 minMaxTimeWaitBetweenMoves = new Vector2(0.5f, 3);
	public float stopRefreshWallAfter = 0.5f;
	public float overrideMoveSpeed = -1;
	public float cantMoveAtStartTimer = 0.5f;
	public bool uturnOnlyAfterPause = false;
	[Tooltip("Time before controller can go again to Surprised state after loosing a target.")]
	public float timeBeforeSuprisedAfterLoosingTarget;
	public float timeDesiredSpeed0WhenInitRoaming = 0;
	public bool preventMovementAtSpawn = false;


	public GameAction[] toDoOnEnterRoaming = new GameAction[] { };
	public GameAction[] toDoOnExitRoaming = new GameAction[] { };
	public UpdatableGameActionGroup toDoDuringRoaming;
}
