/*
 * Tuning data for top-down roaming: how long moves last, the waits between moves, a speed
 * override, delays at start, player detection and the actions run on entering, during and on
 * exiting roaming.
 */
using Magic;
using System;
using UnityEngine;

public class TopDownRoamingData : GameData
{
    /// <summary>
    /// A positive overrideTime wins; otherwise each call draws a new duration from
    /// RoamingTimeRange, between 0.25 and 1 with the defaults.
    /// </summary>
    public float GetTime()
    {
        if (overrideTime > 0)
        {
            return overrideTime;
        }
        else return UnityEngine.Random.Range(RoamingTimeRange.x, RoamingTimeRange.y);
    }
    public Vector2 RoamingTimeRange = new Vector2(0.25f, 1f);
    public bool disablePlayerDetectionWhenNotRoaming = true;
    public float overrideTime;
    public Vector2 minMaxTimeWaitBetweenMoves = new Vector2(0.5f, 3);
    public bool uturnOnlyAfterPause;
    public float overrideMoveSpeed = -1;

    public float cantMoveAtStartTimer = 0.5f;

  
    [Tooltip("Time before controller can go again to Surprised state after loosing a target.")]
    public float timeBeforeSuprisedAfterLoosingTarget; 
    
    public float timeDesiredSpeed0WhenInitRoaming;
    /// <summary>
    /// Both action lists default to empty arrays rather than null.
    /// </summary>
    public GameAction[] toDoOnEnterRoaming = new GameAction[0];
    public GameAction[] toDoOnExitRoaming =  new GameAction[0];


    public bool preventMovementAtSpawn;

    public UpdatableGameActionGroup toDoDuringRoaming;
}
