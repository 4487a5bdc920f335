/*
 * Checks whether the owner faces toward or away from the target by comparing which side the target
 * is on with the owner's sprite direction. Init caches the owner's movement and facing behaviors,
 * and CheckLook looks up the target's movement again only when the target changes. Both timing
 * queries return the same result.
 */
using Magic.Helpers;
using System;
using UnityEngine;

public class LookingEnemyConditionData : GenericCombatDecisionConditionData
{
    public enum DirectionType { Toward, NotToward}
    public class LookingEnemyConditionTempData : ConditionTempData
    {

        public MagicCustomController currentTarget;
        public ControllerMovement targetMove;
        public ControllerMovement ownerMove;
        public UturnHandler ownerUturn;
    }

    public DirectionType lookDirection;

    public override Type TempDataType
    {
        get
        {
            return typeof(LookingEnemyConditionTempData);
        }
    }

    public override void Init(ConditionTempData data, MagicCustomController owner)
    {
        if (!(data is LookingEnemyConditionTempData))
        {
            return;
        }

        LookingEnemyConditionTempData rangeData = (data as LookingEnemyConditionTempData);

        owner.TryGetSpecificBehavior(ref rangeData.ownerMove);
        owner.TryGetSpecificBehavior(ref rangeData.ownerUturn);
    }

    public override bool CanBeDoneNow(ConditionTempData data, MagicCustomController target)
    {
        return CouldBeDoneInFuture(data, target);
    }

    public override bool Choose(ConditionTempData data)
    {
        return true;
    }

    public override bool CouldBeDoneInFuture(ConditionTempData data, MagicCustomController target)
    {
        if (!(data is LookingEnemyConditionTempData))
        {
            return false;
        }

        LookingEnemyConditionTempData rangeData = (data as LookingEnemyConditionTempData);
        return CheckLook(rangeData, target);
    }

    private bool CheckLook(LookingEnemyConditionTempData lookingDirData, MagicCustomController target)
    {
        if (lookingDirData.currentTarget == null || lookingDirData.targetMove == null || lookingDirData.currentTarget != target)
        {
            lookingDirData.currentTarget = target;
            target.TryGetSpecificBehavior(ref lookingDirData.targetMove);
        }

        // +1 when the target is to the right of the owner and -1 when it is to the left;
        // Mathf.Sign returns +1 for zero, so an equal x counts as right.
        float signOfTargetRelativeToEnemy = Mathf.Sign(lookingDirData.targetMove.GetControllerCenter().x - lookingDirData.ownerMove.GetControllerCenter().x);

        // The owner counts as looking toward the target when this side sign differs from
        // GetSpriteDirection: with the target on the right (+1), a sprite direction of -1 gives
        // true and +1 gives false.
        bool isLookingTowards = signOfTargetRelativeToEnemy != lookingDirData.ownerUturn.GetSpriteDirection();

        // && binds tighter than ||, so this reads (Toward and looking toward) or (NotToward and
        // not looking toward).
        return (lookDirection == DirectionType.Toward && isLookingTowards 
            || lookDirection == DirectionType.NotToward && !isLookingTowards);

    }
}
