/*
 * Configuration for a combat decision that teleports the controller onto a listed room pattern
 * near the player. TeleportToShapeDecisionLink reads these fields to pick the destination, run the
 * actions around the move and time the effect.
 */
using System;
using Magic.StateMachine;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class TeleportToShapeDecision : GenericCombatBehaviorHandler.GenericAttackDecision<TeleportToShapeDecisionLink>
{
    /// <summary>
    /// Only patterns whose name appears here are candidates. The cell offset is added to the
    /// pattern's base cell to get the destination.
    /// </summary>
    public PatternAndPos[] possiblePatterns;
    public GameAction[] toDoJustBeforeTP;
    public GameAction[] toDoJustAfterTP;
    [Space] public SpawnFxAction fxFromStartToEnd;

    public bool raycastTowardsPlayer;
    [Space] public String[] canSeeThroughTags;
    
    [Space]
    public bool onlyTpInBackOfPlayer = false;
    public bool onlyTpIfMinimumDistanceOfPlayerX = false;
    public float minDistanceX;
    public bool onlyTpIfMinimumDistanceOfPlayerY = false;
    public float minDistanceY;
    public bool onlyTpIfMaximumDistanceOfPlayerX = false;
    public float maxDistanceX;
    public bool onlyTpIfMaximumDistanceOfPlayerY = false;
    public float maxDistanceY;

    public override string DescriptionPrefix => "TeleportToShape";

    public class PatternAndPos
    {
        public String patternName;
        public Vector2Int positionTeleportOffset;
    }

    /// <summary>
    /// Seconds before the controller actually moves. The travelling effect only runs when this is
    /// above zero.
    /// </summary>
    public float delayBetweenStartTpAndEffectiveTpBack = 1;
}
