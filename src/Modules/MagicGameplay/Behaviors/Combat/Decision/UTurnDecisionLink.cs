/*
 * Turns the controller when a UTurnDecision is chosen. Left gives -1, Right gives 1, and Flip
 * negates the current sprite direction; UturnHandler.MeshDirectionChoose then applies the result.
 */
using UnityEngine;

public class UTurnDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public UturnHandler uturn;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        UTurnDecision uTurnDecision = decision as UTurnDecision;
        float directionCoef = 0;
        switch (uTurnDecision.uturnType)
        {
            case UTurnDecision.UTurnType.ChooseDirection:
                if (uTurnDecision.direction == UTurnDecision.UturnDirection.Left)
                {
                    directionCoef = -1;
                }
                else
                {
                    directionCoef = 1;
                }
                break;
            case UTurnDecision.UTurnType.Flip:
                // E.g. a sprite direction of 1 becomes -1.
                directionCoef = uturn.GetSpriteDirection() * (-1);
                break;
        }
        uturn.MeshDirectionChoose(directionCoef, 0, 0, false, true);
        
    }
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // The UturnHandler is looked up among the controller's children only when not assigned.
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
    }
}
