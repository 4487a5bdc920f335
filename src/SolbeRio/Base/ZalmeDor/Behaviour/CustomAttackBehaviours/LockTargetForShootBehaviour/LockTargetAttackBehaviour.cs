/*
 * When executed, saves on the EnemyShootTargetManager either the direction to the nearest player
 * or that player's position. Earlier saved spots are optionally cleared first, and the data
 * chooses between the single and multiple save methods. Nothing happens if no manager is linked.
 */
using UnityEngine;

public class LockTargetAttackBehaviour : OneTimeAttackBehavior
{
    public EnemyShootTargetManager enemyShootTarget = null;

    protected override void Execute(OneTimeAttackSubBehaviorData data)
    {
        base.Execute(data);

        LockTargetAttackData lockTargetData = data as LockTargetAttackData;
        if (enemyShootTarget)
        {
            // The reset runs before saving, so the new entries are not added to the old ones.
            if (lockTargetData.resetSavedSpots)
                enemyShootTarget.ResetLastestPositionAndDirectionOfPlayer();
            
            switch (lockTargetData.lockType)
            {
                case LockTargetAttackData.LockType.Direction:
                    if (lockTargetData.useMultipleSavedSpots)
                        enemyShootTarget.SaveDirectionsToNearestPlayer();
                    else
                        enemyShootTarget.SaveDirectionToNearestPlayer();
                    break;
                case LockTargetAttackData.LockType.Position:
                    if (lockTargetData.useMultipleSavedSpots)
                        enemyShootTarget.SavePositionsOfNearestPlayer();
                    else
                        enemyShootTarget.SavePositionOfNearestPlayer();
                    break;

            }
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (enemyShootTarget == null)
            enemyShootTarget = controller.GetComponentInChildren<EnemyShootTargetManager>();
    }

}
