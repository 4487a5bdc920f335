/*
 * Settings for a decision that teleports the controller either to a named or categorised target or
 * to the nearest player. TeleportToTargetDecisionLink passes them to TeleportMoveHandler.
 */
using System;
using UnityEngine;

[Serializable]
public class TeleportToTargetDecision : GenericCombatBehaviorHandler.GenericAttackDecision<TeleportToTargetDecisionLink>
{
    public Flag teleportFlag;
    
    [Tooltip("Force controller direction when controller reappear : 0 => No Direction | -1 => right  |  1 => left")]
    [Range(-1,1)]
    public int forceDirection;
    
    public TeleportType teleportType;
    
    public TargetType targetType;
    
    
    public String target;
    public bool randomTarget;

    public override string DescriptionPrefix => "Teleport to target";
    public bool currentRoom=true;
    
    public bool useHorizontalPos = true;
    public bool useVerticalPos = true;
    public Vector2 offset =Vector2.zero;
    
    
    /// <summary>
    /// Under ToTarget, the linker only handles Name and Category; Player there leads to no teleport
    /// call.
    /// </summary>
    public enum TargetType
    {
        Name,Category,Player
    }
    
    public enum TeleportType
    {
        ToTarget,ToPlayer
    }
}
