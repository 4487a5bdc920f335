/*
 * A combat decision that moves the controller toward a target. When chosen, the link passes the
 * whole decision to the MoveToTargetBehaviour found among the controller's children. The
 * decision's fields are settings for that behaviour: what to target, how long to move, when to
 * stop if blocked, optional speed, animation and target refresh overrides, and a direction to face
 * at the end.
 */
using UnityEngine;
using UnityEditor;
using Magic.Helpers;
using Magic.HitBox.Hit;

public class MoveToTargetDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public MoveToTargetBehaviour moveToTargetBehaviour;

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        // Adds nothing to the base initialisation.
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);
        MoveToTargetDecision attackData = decision as MoveToTargetDecision;
        // The move starts in the same call, after the base Choose has run.
        BeginMoveTo(attackData);
    }

    /// <summary>
    /// Public, so a move can also be started from a decision without going through Choose.
    /// </summary>
    public void BeginMoveTo(MoveToTargetDecision moveDecision)
    {
        moveToTargetBehaviour.DoMoveToTarget(moveDecision);
    }

    protected override void LinkAllDependencies()
    {
        // A behaviour assigned beforehand is kept, and the child search runs only when the field
        // is empty.
        if (moveToTargetBehaviour == null)
        {
            moveToTargetBehaviour = controller.GetComponentInChildren<MoveToTargetBehaviour>();
        }
    }
}

[System.Serializable]
public class MoveToTargetDecision : GenericCombatBehaviorHandler.GenericAttackDecision<MoveToTargetDecisionLink>
{
    public override string DescriptionPrefix => "Move to target";
    
    public MoveType moveType;

    [Tooltip("Update player position during move")]
    public bool updatePlayerPos;

    [Tooltip("Get the ground position under the player")]
    public bool getPlayerGroundUnderPos;

    public float maxMoveDuration = 5;

    public bool doUTurn = true;
    public bool currentRoom = true;
    public float detectionRadius;
    public bool stopIfMotionless;

    [System.Serializable]
    public class MotionlessParam
    {
        public bool checkX = true;
        public bool checkY = true;
        [Tooltip("Max duraiton the controller can stay motionless (block by something) before stopping its movement")]
        public float maxMotionlessDuration = 5;
    }
    public MotionlessParam motionlessParam = new MotionlessParam();

    public TargetType targetType;
    public string target;
    public bool randomTarget;
    public bool useHorizontalPos = true;
    public bool useVerticalPos = true;
    public Vector2 offset = Vector2.zero;

    public bool ForceRefreshTarget;
    public TargetingHandlerData dataForTargetRefresh;
    public bool refreshTargetDuringMove;
    public bool overrideSpeed;
    public Vector2 speed = Vector2.one;
    public bool changeMoveAnim;
    public string animMoveParam = "RoamingIndex";
    public int animMoveIndex;

    [Tooltip("Force controller direction when controller finish this move : 0 => No Direction | -1 => right  |  1 => left"), Range(-1, 1)]
    public int forceDirection = 0;

    public enum MoveType { ToTarget, ToPlayer }
    /// <summary>
    /// Selects how the target string is interpreted, by name or by category, or whether the player
    /// or the targeting handler is used instead.
    /// </summary>
    public enum TargetType { Name, Category, Player, TargetHandler }
}
