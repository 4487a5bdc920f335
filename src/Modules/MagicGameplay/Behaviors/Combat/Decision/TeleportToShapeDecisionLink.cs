/*
 * Teleports the controller onto a free room pattern near the player when the decision is chosen.
 * Choose asks FindClosestToPlayerFreePattern for the nearest listed pattern whose footprint passes
 * the occupation, tile, distance, facing and line-of-sight checks; the line-of-sight check is
 * CheckIfVisible, using the Ground-only filter set in Init. Choose then runs the pre-teleport
 * actions, switches the state machine to Hide, optionally slides an effect toward the destination,
 * and schedules TeleportBack. After the delay, TeleportBack moves the controller, runs the
 * post-teleport actions, returns to Combat, faces the player and releases the effect kept in a
 * field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.NanoSystem;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.StateMachine;
using UnityEngine;
using Magic.Helpers;
using UnityEngine.Serialization;
using Magic.RoomEditor;

/// <summary>
/// Link the TeleportToShape decision back to the controller
/// </summary>
public class TeleportToShapeDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public PatternDetector pattern;
    public BaseControllerMovement move;
    /// <summary>
    /// Reused raycast result buffer shared by every CheckIfVisible call on this instance.
    /// </summary>
    List<RaycastHit2D> allHits = new List<RaycastHit2D>();
    /// <summary>
    /// Only the layer mask is used; Init restricts it to the Ground layer, so the raycasts see no
    /// other layer.
    /// </summary>
    ContactFilter2D filter = new ContactFilter2D() { useLayerMask = true };
    /// <summary>
    /// Effect stored by the latest Choose that spawned one and released by TeleportBack; a later
    /// Choose within the delay replaces it.
    /// </summary>
    private GameObject fxStartToEnd;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
        filter.SetLayerMask(1 << LayerMask.NameToLayer("Ground"));

        if (decision is TeleportToShapeDecision desc)
        {
            // Requests the effect prefab from ResourceLoader ahead of any Choose that spawns it.
            if (desc.fxFromStartToEnd)
            {
                ResourceLoader.singleton.LoadSingle(desc.fxFromStartToEnd.fxToSpawn, false);
            }
        }
    }

    /// <summary>
    /// Choose this decision
    /// </summary>
    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);

        // Nothing happens beyond base.Choose when there is no player or no pattern qualifies.
        UserControllableSimple player = PlayerSpawner.GetFirstPlayer();
        if (player)
        {
            PatternRoomData.PatternInstance result = FindClosestToPlayerFreePattern(decision, player.roomChange.myRoom,
                player.roomChange.myRoom.patternData.allPatternsFlat, player, handler);


            if (result != null)
            {
                TeleportToShapeDecision tpDesc = decision as TeleportToShapeDecision;
                // Not null here, because the search only keeps candidates that FindRelated
                // matches.
                TeleportToShapeDecision.PatternAndPos tpOffsetAndPos = FindRelated(result.name, tpDesc);

                for (int i = 0; i < tpDesc.toDoJustBeforeTP.Length; i++)
                {
                    tpDesc.toDoJustBeforeTP[i].Action(handler);
                }

                StateMachine sm = null;
                if (handler.controller.TryGetSpecificBehavior(ref sm))
                {
                    // Hide lasts through the delay; TeleportBack leaves it by transitioning to
                    // Combat.
                    sm.TransitionTo("Hide");
                }

                // Centre of the base cell shifted by the offset, e.g. base (4,6) with offset
                // (1,-1) gives cell (5,5).
                Vector2 targetPos = player.roomChange.myRoom.CellToWorld(result.basePosition + tpOffsetAndPos.positionTeleportOffset,
                    TextAnchor.MiddleCenter);

                // With a delay of zero or less, no effect is spawned and RunAfter receives that
                // delay directly.
                if (tpDesc.fxFromStartToEnd && tpDesc.delayBetweenStartTpAndEffectiveTpBack > 0)
                {
                    tpDesc.fxFromStartToEnd.Action(handler);
                    fxStartToEnd = tpDesc.fxFromStartToEnd.Instanciated;
                    SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(MoveFxFromStartToEnd(fxStartToEnd, targetPos, tpDesc.delayBetweenStartTpAndEffectiveTpBack));
                }
                // targetPos and player are captured now, so the destination stays fixed even if
                // the player moves during the delay.
                MagicUtility.RunAfter(() =>
                {
                    TeleportBack(handler, player, tpDesc, targetPos);
                }, tpDesc.delayBetweenStartTpAndEffectiveTpBack);

               
            }
        }

    }

    /// <summary>
    /// Moves the effect linearly from its spawn position toward target over totalTime. With
    /// totalTime 1 and 0.25 s frames it sits at 0, 25, 50 and 75 percent, and the loop ends without
    /// placing it exactly on target.
    /// </summary>
    private IEnumerator MoveFxFromStartToEnd(GameObject toMove, Vector2 target,
        float totalTime)
    {
        Vector3 startPos = toMove.transform.position;
        float time = 0;
        while (time < totalTime)
        {
            toMove.transform.position = Vector2.Lerp(startPos, target, time / totalTime);
            time += Time.deltaTime;
            yield return null;
        }
    }

    void TeleportBack(GenericCombatBehaviorHandler handler, UserControllableSimple player,
        TeleportToShapeDecision tpDesc, Vector2 targetPos)
    {
        // Both the movement component and the handler's own transform are moved to the
        // destination.
        move.TeleportTo(targetPos);
        MonoBehaviour mono = handler;
        mono.transform.position = targetPos;


        for (int i = 0; i < tpDesc.toDoJustAfterTP.Length; i++)
        {
            tpDesc.toDoJustAfterTP[i].Action(mono);
        }

        handler.playerDetector.ForceAddPlayer(player.controller);

        StateMachine sm = null;
        if (handler.controller.TryGetSpecificBehavior(ref sm))
        {
            sm.TransitionTo("Combat");
        }

        handler.playerDetector.ForceAddPlayer(player.controller);


        UturnHandler u = null;
        if (handler.controller.TryGetSpecificBehavior(ref u))
        {
            // Vector from the controller's new position to the player, so the controller faces the
            // player after reappearing.
            Vector2 dir = player.movementHandler.GetPosition() - move.GetPosition();
            u.MeshDirectionChoose(dir.x, dir.y, 1, false, false);
        }

        PoolManager.Release(fxStartToEnd);
    }


    /// <summary>
    /// Linear search returning the first entry whose patternName equals name exactly, or null when
    /// none does.
    /// </summary>
    TeleportToShapeDecision.PatternAndPos FindRelated(string name, TeleportToShapeDecision tpDecision)
    {
        for (int i = 0; i < tpDecision.possiblePatterns.Length; i++)
        {
            if (name == tpDecision.possiblePatterns[i].patternName)
            {
                return tpDecision.possiblePatterns[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Static, so all instances share this scratch list; it is cleared at the start of each search.
    /// </summary>
    static List<int> testablePatternIndex = new List<int>();

    /// <summary>
    /// Find the closest pattern from the player that fullfil posiiton condition
    /// </summary>
    public PatternRoomData.PatternInstance FindClosestToPlayerFreePattern(GenericCombatBehaviorHandler.GenericAttackDecision decision, RoomData room,
        List<PatternRoomData.PatternInstance> allPatternsFlat, UserControllable player,
        GenericCombatBehaviorHandler handler)
    {
        // closestDist starts at float.MaxValue so the first fully passing candidate is kept; later
        // ones must be strictly nearer.
        PatternRoomData.PatternInstance closest = null;
        TeleportToShapeDecision tpDecision = decision as TeleportToShapeDecision;

        float closestDist = float.MaxValue;
        if (allPatternsFlat.Count > 0 && player)
        {
            var grid_occupation = GridManager.singleton.GetGridCorrespondingToRoom(room);

            Vector2 playerPos = player.movementHandler.GetPosition();
            Vector2Int playerHealthCell = room.WorldToCell(playerPos);


            // The room is split into 10x10 cell blocks for the nearPatternPerCell lookup, e.g.
            // cell (25,12) lies in block (2,1). Truncation toward zero puts cells -1 to -9 in
            // block 0 as well.
            int cellPlayerX = (int) (playerHealthCell.x * 0.1f);
            // Blocks past the room edge are clamped: with mapSize.x 40 there are 4 blocks, and a
            // player in cell 45 maps to block 3.
            if (cellPlayerX >= Mathf.CeilToInt(room.mapSize.x*0.1f))
            {
                cellPlayerX = (int) (room.mapSize.x * 0.1f) - 1;
            }

            int cellPlayerY = (int) (playerHealthCell.y * 0.1f);
            if (cellPlayerY >= Mathf.CeilToInt(room.mapSize.y*0.1f))
            {
                cellPlayerY = (int) (room.mapSize.y * 0.1f) - 1;
            }

            if (cellPlayerX <= -1 || cellPlayerY <= -1 || room.nearPatternPerCell.Length == 0)
            {
                return  null;
            }

            // Blocks are stored column by column in X: with mapSize.y 30 there are 3 blocks per
            // column, so block (2,1) is index 1 + 2*3 = 7.
            int playerCell = (cellPlayerY + (cellPlayerX * Mathf.CeilToInt(room.mapSize.y *0.1f)));
            

            PatternRoomData.PatternInstanceList close_patterns = room.nearPatternPerCell[playerCell];

            testablePatternIndex.Clear();
            for (var i = 0; i < close_patterns.list.Count; i++)
            {
                if (FindRelated(close_patterns.list[i].name, tpDecision) != null)
                {
                    testablePatternIndex.Add(i);
                }
            }
            
            // Candidates are consumed from the front in list order; each one either replaces
            // closest or is dropped.
            while (testablePatternIndex.Count > 0)
            {
                var next_pattern_index = 0;
                var candidate = close_patterns.list[testablePatternIndex[next_pattern_index]];
                testablePatternIndex.RemoveAt(next_pattern_index);
                bool candidateIsOk = true;
                Vector2Int basePosition = candidate.basePosition;
                
                TeleportToShapeDecision.PatternAndPos tpOffsetAndPos = FindRelated(candidate.name, tpDecision);
                Vector2 worldPositionCandidate = room.CellToWorld(candidate.basePosition + tpOffsetAndPos.positionTeleportOffset,
                    TextAnchor.MiddleCenter);
                Vector2 playerToCandidate = (worldPositionCandidate) - (Vector2) player.movementHandler.GetPosition();

                // Distances stay squared, so thresholds are squared too; minDistanceX 3 requires
                // an absolute X gap of at least 3 (dx² ≥ 9).
                float distancePlayerCandidate = Vector2.SqrMagnitude(playerToCandidate);

                float distanceX = playerToCandidate.x * playerToCandidate.x;
                float distanceY = playerToCandidate.y * playerToCandidate.y;

                // Testing against the current best first skips the grid, tile and raycast checks
                // for candidates that could not win.
                if (distancePlayerCandidate >= closestDist)
                {
                   candidateIsOk = false;
                }

                else if (tpDecision.onlyTpIfMinimumDistanceOfPlayerX && distanceX < tpDecision.minDistanceX * tpDecision.minDistanceX)
                {
                    candidateIsOk = false;
                }
                else if (tpDecision.onlyTpIfMinimumDistanceOfPlayerY && distanceY < tpDecision.minDistanceY *  tpDecision.minDistanceY)
                {
                    candidateIsOk = false;
                }
                else if (tpDecision.onlyTpIfMaximumDistanceOfPlayerX && distanceX > tpDecision.maxDistanceX *  tpDecision.maxDistanceX)
                {
                    candidateIsOk = false;
                }
                else if (tpDecision.onlyTpIfMaximumDistanceOfPlayerY && distanceY > tpDecision.maxDistanceY *  tpDecision.maxDistanceY)
                {
                    candidateIsOk = false;
                }
                else
                {
                    // Every footprint cell, from basePosition over size.x by size.y, must pass.
                    // The first failing cell jumps to after_loop and leaves both loops.
                    for (int j1 = 0; j1 < candidate.size.x; j1++)
                    {
                        for (int j2 = 0; j2 < candidate.size.y; j2++)
                        {
                            Vector2Int position = basePosition;
                          
                            position.x += j1;
                            position.y += j2;

                            if (grid_occupation != null)
                            {
                                // The grid is read under a lock on the occupation grid object; a
                                // value of 0 or more marks the cell as taken.
                                lock (grid_occupation.occupationGrid)
                                {
                                    if ((grid_occupation.occupationGrid.Get(position.x, position.y) >= 0))
                                    {
                                        candidateIsOk = false;
                                        goto after_loop;
                                    }   
                                }
                            }

                            if (room.GetGroundTileAtCoords(position.x,position.y).type == TileType.Water || room.GetGroundTileAtCoords(position.x,position.y).type == TileType.Lava)
                            {
                                candidateIsOk = false;
                                goto after_loop;
                            }

                            // Without a grid for the room, only the water and lava test applies.
                            if (grid_occupation == null)
                            {
                                continue;
                            }

                            float gridValue = grid_occupation.finalGrid.Get(position.x, position.y);
                            // finalGrid values of 1 or less, or strictly between 500 and 999,
                            // reject the cell.
                            if (gridValue <= 1||
                                (gridValue >500 && gridValue < 999))
                            {
                                candidateIsOk = false;
                                goto after_loop;
                            }

                            if (grid_occupation.ContainsAttractorAtCell(position))
                            {
                                candidateIsOk = false;
                                goto after_loop;
                            }
                        }
                    }

                    // Rejects candidates on the side the player's sprite faces. Mathf.Sign returns
                    // 1 for zero, so a candidate at the player's exact X counts as the positive
                    // side. The raycast runs only when this test does not reject.
                    if (tpDecision.onlyTpInBackOfPlayer &&
                        player.uturnHandler.GetSpriteDirection() == Mathf.Sign(worldPositionCandidate.x - player.movementHandler.GetPosition().x))
                    {
                        candidateIsOk = false;
                    }
                    
                    else if (tpDecision.raycastTowardsPlayer)
                    {
                        if (!CheckIfVisible(tpDecision, player.movementHandler, worldPositionCandidate))
                        {
                            candidateIsOk = false;
                        }
                    }
                    
                }
                // Reached after a full check or from any goto; a rejected candidate leaves closest
                // and closestDist unchanged.
                after_loop:
                if (candidate != null && candidateIsOk)
                {
                    closest = candidate;
                    closestDist = distancePlayerCandidate;
                }
            }
        }

        return closest;
    }
    
    /// <summary>
    /// True when nothing on the Ground layer blocks the ray from testPosition to the player's
    /// controller centre, ignoring effector colliders and colliders whose tag is in
    /// canSeeThroughTags.
    /// </summary>
    private bool CheckIfVisible(TeleportToShapeDecision tpDecision, ControllerMovement playerMove,Vector2 testPosition)
    {
        Vector2 dir = (Vector2) playerMove.GetControllerCenter() - testPosition;

        // Set true so a collider enclosing testPosition is reported; afterwards it is set to
        // false, not back to its earlier value.
        Physics2D.queriesStartInColliders = true;
        int hitCount = Physics2D.Raycast(testPosition, dir, filter, allHits, dir.magnitude);
        Physics2D.queriesStartInColliders = false;

        for (int i = 0; i < hitCount; i++)
        {
            if (!allHits[i])
            {
                continue;
            }

            if (allHits[i].collider.usedByEffector)
            {
                continue;
            }

            // With no tags configured, the first non-effector hit blocks the view.
            if (tpDecision.canSeeThroughTags.Length == 0)
            {
                return false;
            }

            bool ok = false;
            for (int j = 0; j < tpDecision.canSeeThroughTags.Length; j++)
            {
                if (allHits[i].collider.tag == tpDecision.canSeeThroughTags[j])
                {
                    ok = true;
                    break;
                }
            }

            if (!ok)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each reference is filled from the controller's children only when it is not already
    /// assigned.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (pattern == null)
        {
            pattern = controller.GetComponentInChildren<PatternDetector>();
        }

        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
    }
}
