/*
 * Turns a chosen TeleportToTargetDecision into a single TeleportMoveHandler call, selected by
 * teleport type and, for ToTarget, by target type.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class TeleportToTargetDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public TeleportMoveHandler teleport;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        // Precondition: decision is a TeleportToTargetDecision, since DoTeleport reads the cast
        // result right away.
        TeleportToTargetDecision moveDecision = decision as TeleportToTargetDecision;
        DoTeleport(moveDecision);
    }

    /// <summary>
    /// ToTarget uses target, randomTarget and currentRoom; ToPlayer uses offset and the horizontal
    /// and vertical flags. teleportFlag and forceDirection go to both branches.
    /// </summary>
    public void DoTeleport(TeleportToTargetDecision moveDecision)
    {
        switch (moveDecision.teleportType)
        {
            case TeleportToTargetDecision.TeleportType.ToTarget:

                switch (moveDecision.targetType)
                {
                    case TeleportToTargetDecision.TargetType.Name:
                        teleport.DoTeleportToTargetByName(moveDecision.target, moveDecision.randomTarget, moveDecision.currentRoom, moveDecision.teleportFlag,moveDecision.forceDirection);
                        break;
                    case TeleportToTargetDecision.TargetType.Category:
                        teleport.DoTeleportToTargetByCategory(moveDecision.target, moveDecision.randomTarget, moveDecision.currentRoom,moveDecision.teleportFlag,moveDecision.forceDirection);
                        break;
                }
                break;
            case TeleportToTargetDecision.TeleportType.ToPlayer:
                teleport.DoTeleportToNearestPlayer(moveDecision.teleportFlag,moveDecision.offset, moveDecision.useHorizontalPos, moveDecision.useVerticalPos,moveDecision.forceDirection);
                break;
        }
    }
    
    /// <summary>
    /// The TeleportMoveHandler is looked up among the controller's children only if none is
    /// assigned.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (teleport == null)
        {
            teleport = controller.GetComponentInChildren<TeleportMoveHandler>();
        }
    }
}
