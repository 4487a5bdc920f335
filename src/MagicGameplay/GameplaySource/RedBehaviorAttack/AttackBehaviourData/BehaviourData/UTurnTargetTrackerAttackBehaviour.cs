/*
 * Turns the controller to face the first player during an attack, with separate state for each
 * data entry. State lives in valuesByData: OnAtkStart adds an entry, the update callbacks read it
 * and OnAtkExit removes it, so the callbacks must arrive in that order. FlipToTarget recomputes
 * which way the character should face and, depending on the data, flips at once, past a distance
 * or after a delay. Flip applies a cooldown between flips. With turnOnlyAtTheEnd, the turn waits
 * until the time window ends or the attack exits.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;

public class UTurnTargetTrackerAttackBehaviour : GenericAttackBehavior
{
    /// <summary>
    /// Keyed by the data asset, so attacks that use different data keep separate Values.
    /// </summary>
    public Dictionary<UTurnTargetTrackerAttackBehaviourData, Values> valuesByData = new Dictionary<UTurnTargetTrackerAttackBehaviourData, Values>();
    public BaseControllerMovement move;
    public UturnHandler uTurnHandler;

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        UTurnTargetTrackerAttackBehaviourData flipData = data as UTurnTargetTrackerAttackBehaviourData;
        // Dictionary.Add throws if this data entry is already running, because the entry is only
        // removed in OnAtkExit.
        valuesByData.Add(flipData, new Values());

        if (flipData.ExecuteAtStart)
        {
            FlipToTarget(flipData);
        }
    }

    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);

        UTurnTargetTrackerAttackBehaviourData flipData = data as UTurnTargetTrackerAttackBehaviourData;
        // Facing is re-evaluated on every update, which also refreshes the shouldFace flags that
        // Flip checks.
        FlipToTarget(flipData);
        Values instanceParam = valuesByData[flipData];

        // The cooldown keeps counting below zero. Flip only needs it to be at or below 0.
        instanceParam.nextFlipCooldown -= Time.deltaTime;

        // A pending TIME flip counts down from flipTime and is forced past the cooldown when it
        // reaches 0. Example: a flipTime of 1 at 60 fps fires after about 60 updates.
        if (instanceParam.willFlipIn > 0)
        {
            instanceParam.willFlipIn -= Time.deltaTime;
            if (instanceParam.willFlipIn <= 0)
            {
                Flip(instanceParam, flipData, true);
            }
        }
    }

    public override void OnAtkUpdateOutTiming(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdateOutTiming(atkTime, duration, data);

        // Outside the window, only times past endTime trigger the deferred turn. With the default
        // endTime of -1, any non-negative time does.
        if (atkTime > data.endTime)
        {
            CheckTurnAtEndOfTime(data as UTurnTargetTrackerAttackBehaviourData, atkTime);
        }
    }

    public override void OnAtkExit(AttackSubBehaviorData data, Flag f)
    {
        base.OnAtkExit(data, f);
        UTurnTargetTrackerAttackBehaviourData flipData = data as UTurnTargetTrackerAttackBehaviourData;

        // Makes sure the deferred turn happens once before the state is discarded, even if the
        // window end was never reached.
        if (flipData.turnOnlyAtTheEnd && !valuesByData[flipData].hasTurnAtEnd)
        {
            TurnAtEnd(valuesByData[flipData], flipData);
        }

        valuesByData.Remove(flipData);
    }

    void CheckTurnAtEndOfTime(UTurnTargetTrackerAttackBehaviourData flipData, float time)
    {
        if (flipData.turnOnlyAtTheEnd && !valuesByData[flipData].hasTurnAtEnd)
        {
            TurnAtEnd(valuesByData[flipData], flipData);
        }
    }

    void TurnAtEnd(Values instanceParam, UTurnTargetTrackerAttackBehaviourData flipData)
    {
        // hasTurnAtEnd makes the end turn fire only once across both the window-end path and the
        // exit path.
        if (!instanceParam.hasTurnAtEnd)
        {
            Flip(instanceParam, flipData, true);
            instanceParam.hasTurnAtEnd = true;
        }
    }

    void FlipToTarget(UTurnTargetTrackerAttackBehaviourData flipData)
    {
        var instanceParam = valuesByData[flipData];
        switch (flipData.target)
        {
            case UTurnTargetTrackerAttackBehaviourData.ETarget.PLAYER:
                // Without the movement or u-turn reference nothing is recomputed, so the previous
                // facing flags stay as they were.
                if (move != null && uTurnHandler != null)
                {
                    Vector2 v = move.GetControllerCenterBottom();
                    var player = PlayerSpawner.GetFirstPlayer();
                    // With no player, the target falls back to the world origin.
                    Vector2 playerV = player != null ? player.movementHandler.GetControllerCenterBottom() : Vector2.zero;
                    // A sprite direction of 0 or more is treated as facing right. Example: self at
                    // x=5, player at x=2 and facing right gives shouldFaceLeftAtEnd true. If
                    // already facing left, both flags are false and Flip does nothing.
                    instanceParam.shouldFaceLeftAtEnd = v.x > playerV.x && uTurnHandler.GetSpriteDirection() >= 0;
                    instanceParam.shouldFaceRightAtEnd = v.x < playerV.x && uTurnHandler.GetSpriteDirection() < 0;

                    // This is the absolute horizontal gap. A gap at or below
                    // horizontalDeltaToNotFlick never triggers a flip here; for example, 0.05
                    // against the default of 0.1 does not.
                    float vS = v.x > playerV.x ? Mathf.Abs(v.x - playerV.x) : Mathf.Abs(playerV.x - v.x);
                    if (!flipData.turnOnlyAtTheEnd && vS > flipData.horizontalDeltaToNotFlick)
                    {
                        switch (flipData.flipBehavior)
                        {
                            case UTurnTargetTrackerAttackBehaviourData.EFlipBehavior.INSTANT:
                                Flip(instanceParam, flipData);
                                break;
                            case UTurnTargetTrackerAttackBehaviourData.EFlipBehavior.DISTANCE:
                                if (vS >= flipData.flipDistance)
                                {
                                    Flip(instanceParam, flipData);
                                }
                                break; 
                            case UTurnTargetTrackerAttackBehaviourData.EFlipBehavior.TIME:
                                // The timer is armed only when none is pending, so repeated
                                // updates do not restart the countdown.
                                if (instanceParam.willFlipIn < 0)
                                {
                                    instanceParam.willFlipIn = flipData.flipTime;
                                }
                                break;
                        }
                    }
                }
                break;
            default:
                MagicDebug.DebugLogError("Target type non handled in " + GetType().Name);
                break;
        }
    }

    protected void Flip(Values instanceParam, UTurnTargetTrackerAttackBehaviourData flipData, bool force = false)
    {
        // A flip happens only when the wanted side differs from the current sprite direction and,
        // unless forced, when the cooldown has run out.
        if ((instanceParam.shouldFaceRightAtEnd && uTurnHandler.GetSpriteDirection() < 0 || 
            instanceParam.shouldFaceLeftAtEnd && uTurnHandler.GetSpriteDirection() >= 0) && 
            (instanceParam.nextFlipCooldown <= 0 || force))
        {
            uTurnHandler.FlipCharacter(true);

            // Deferred end turns start no cooldown.
            if (!flipData.turnOnlyAtTheEnd)
            {
                instanceParam.nextFlipCooldown = flipData.cooldownAfterFlip;
            }
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (move == null)
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        if (uTurnHandler == null)
            uTurnHandler = controller.GetComponentInChildren<UturnHandler>();
    }

    public class Values
    {
        public bool shouldFaceLeftAtEnd;
        public bool shouldFaceRightAtEnd;
        public bool hasTurnAtEnd;
        /// <summary>
        /// Both timers start at -1, meaning no cooldown pending and no delayed flip armed.
        /// </summary>
        public float nextFlipCooldown = -1;
        public float willFlipIn = -1;
    }
}
