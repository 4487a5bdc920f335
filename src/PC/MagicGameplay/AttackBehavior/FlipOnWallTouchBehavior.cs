/*
 * On each attack update, turns the character around when the wall check sees a wall in front and
 * no U-turn is already running, then runs the data's wall-touch actions. Checking for a running
 * U-turn keeps the same wall from triggering repeated flips while the turn plays out.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class FlipOnWallTouchBehavior : GenericAttackBehavior
{
    public WallCheckController wallCheckController;

    public UturnHandler uturnHandler;

    /// <summary>
    /// Missing references are searched from the root transform, so components on sibling branches
    /// of the controller are found too.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (wallCheckController == false)
        {
            wallCheckController = controller.transform.root.GetComponentInChildren<WallCheckController>();
        }

        if (uturnHandler == false)
        {
            uturnHandler =controller.transform.root.GetComponentInChildren<UturnHandler>();
        }
    }
    public override void OnAtkUpdate(float atkTime, float duration, AttackSubBehaviorData data)
    {
        base.OnAtkUpdate(atkTime, duration, data);
        if (wallCheckController.HasWallFront && !uturnHandler.IsPerformingUturn())
        {
            uturnHandler.FlipCharacter(true);

            // The cast expects the data passed in to be a FlipOnWallTouchBehaviorData.
            List<GameAction> toDoOnTouchWall = (data as FlipOnWallTouchBehaviorData).toDoOnTouchWall;
            toDoOnTouchWall?.Execute(this);
        }
    }


}

public class FlipOnWallTouchBehaviorData : AttackSubBehaviorData
{
    public override int uniqueID => 50;

    public override System.Type neededBehavior => typeof(FlipOnWallTouchBehavior);
    public List<GameAction> toDoOnTouchWall = new List<GameAction>();
  
}
