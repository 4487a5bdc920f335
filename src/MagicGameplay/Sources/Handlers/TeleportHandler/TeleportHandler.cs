/*
 * Runs a two-phase teleport for a controller. DoTeleport picks flag-specific or default data,
 * starts the begin animation, switches the state machine to "Teleport", may add invincibility, and
 * arms a random transition timer. UpdateTeleport advances this only when called; when the timer
 * expires it moves the controller, may force its facing, and fires the end trigger. It then waits
 * respawnDuration before EndTeleport restores the previous state. Helper entry points build the
 * destination from the nearest player or from a position target looked up by name or category.
 * Begin and end action arrays run at once or after a delay.
 */
using Magic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

public class TeleportMoveData : GameData
{
    /// <summary>
    /// Each read draws a new value in [x, y]; DoTeleport reads it once, so with the defaults the
    /// disappearance lasts between 0.5 and 1 second.
    /// </summary>
    public float TransitionDuration => UnityEngine.Random.Range(transitionDuration.x, transitionDuration.y);
    public Vector2 transitionDuration = new Vector2(0.5f, 1f);
    public float respawnDuration = 1f;
    [Tooltip("Change Teleport_Index animator param")]
    public int teleportAnimIndex;
    public string TeleportBeginAnim = "Teleport";
    public string TeleportEndTrigger = "EndTeleport";
    /// <summary>
    /// When false, the handler registers itself as an invincibility source at the start of the
    /// teleport and removes it in EndTeleport.
    /// </summary>
    public bool canReceiveDamage;

    /// <summary>
    /// Delay in seconds before onBeginAction runs; zero or less runs it immediately.
    /// timerBeforeEndAction works the same way for onEndAction.
    /// </summary>
    public float timerBeforeBeginAction;
    public GameAction[] onBeginAction;
    public float timerBeforeEndAction;
    public GameAction[] onEndAction;

}
public class TeleportMoveHandler : MagicBehavior
{
    [Serializable]
    public class TeleporteMoveDataCustomFlagToData : FlagToDataList<TeleportMoveData, TeleportMoveDataCouple> { }
    [Serializable]
    public class TeleportMoveDataCouple : FlagDataCouple<TeleportMoveData> { }

    public BaseControllerMovement move;
    public ControllerAnimation animCtrl;
    public RoomChangeDetector roomDetector;
    public Magic.StateMachine.StateMachine stateMachine;
    public DamageReceiver damageReceiver;
    public UturnHandler uturn;
    public EnemyShootTargetManager targetManager;
    /// <summary>
    /// True from DoTeleport until EndTeleport; UpdateTeleport does nothing while false.
    /// </summary>
    protected bool IsTeleporting { get; private set; }
    protected Vector3 teleportPosition;
    protected TeleportMoveData currentTeleportData;
    protected float timer;
    /// <summary>
    /// True during the disappearance phase, false during the respawn wait that follows the move.
    /// </summary>
    private bool inTransition;
    /// <summary>
    /// Facing to force on arrival; 0 keeps the current facing.
    /// </summary>
    private int reappearDirection;
    public TeleporteMoveDataCustomFlagToData allData = new TeleporteMoveDataCustomFlagToData();
    /// <summary>
    /// Teleport the controller to the desired position.
    /// </summary>
    /// <param name="position">The position target</param>
    /// <param name="forceDirection"> -1 right, 1 : left, 0 : dont force </param>
    public void DoTeleport(Vector3 position, Flag teleportType, int forceDirection =0)
    {
        teleportPosition = position;
        // Keeps the controller's current depth so only x and y change.
        teleportPosition.z = controller.transform.position.z;

        // A flag that evaluates to false selects the default data.
        currentTeleportData = teleportType ? allData.GetDataDependingOnUniqueFlag(teleportType) : allData.DefaultData;

        timer = currentTeleportData.TransitionDuration;

        // Sets Teleport_Index before playing the begin animation.
        animCtrl.SetFloat(Animator.StringToHash("Teleport_Index"), currentTeleportData.teleportAnimIndex);
        animCtrl.PlayAnim(currentTeleportData.TeleportBeginAnim);
        stateMachine.TransitionTo("Teleport");

        ExecuteActions(currentTeleportData.onBeginAction, currentTeleportData.timerBeforeBeginAction);

        if (!currentTeleportData.canReceiveDamage)
        {
            damageReceiver.AddInvincibleSource(this, true, false);
        }

        reappearDirection = forceDirection;

        inTransition = true;
        IsTeleporting = true;
    }

    /// <summary>
    /// UpdateTeleport calls this with true, so the state machine returns to the state active before
    /// "Teleport".
    /// </summary>
    public void EndTeleport(bool transitionToOldState)
    {
        if (transitionToOldState)
        {
            stateMachine.TransitionTo(stateMachine.GetPreviousStateName());
        }

        ExecuteActions(currentTeleportData.onEndAction, currentTeleportData.timerBeforeEndAction);

        IsTeleporting = false;
        // Clears the timer so no leftover countdown carries into a later teleport.
        timer = 0;

        if (!currentTeleportData.canReceiveDamage)
        {
            damageReceiver.RemoveInvincibleSource(this, true);
        }
    }

    public void DoTeleportToNearestPlayer(Flag teleportType, Vector2 offset, bool useHorizontalPlayerPos,bool useVecticalPlayerPos, int forceDirection = 0)
    {
        // Without a target manager the call has no effect: no animation, state change or move.
        if (targetManager == null)
        {
            return;
        }
        Vector3 playerPosition = targetManager.GetPositionOfNearestPlayer();

        // Each axis takes the player's coordinate or keeps the controller's own, depending on its
        // flag, while z always stays the controller's.
        Vector3 posTarget = new Vector3(useHorizontalPlayerPos ? playerPosition.x : controller.transform.position.x, useVecticalPlayerPos ? playerPosition.y : controller.transform.position.y, controller.transform.position.z);
        Vector2 offsetFinal = offset;
        // The offset mirrors by facing: offset (2, 0) becomes (-2, 0) with forceDirection -1, or
        // with forceDirection 0 and sprite direction -1.
        if (forceDirection == 0)
        {
            offsetFinal.x *= uturn.GetSpriteDirection();
        }
        else
        {
            offsetFinal.x *= forceDirection;
        }

        posTarget += (Vector3)offsetFinal;

        DoTeleport(posTarget, teleportType, forceDirection);
    }

    public void DoTeleportToTargetByName(string targetName,bool random, bool currentRoom, Flag teleportType, int forceDirection = 0)
    {
        // With currentRoom true the search is limited to roomDetector.myRoom; otherwise null is
        // passed as the room. If no target is found, nothing happens and nothing is logged.
        InGamePositionTarget target = SingletonMagic<InGamePositionTargetManager>.singleton .GetTargetByName(targetName, currentRoom, currentRoom ? roomDetector.myRoom : null);

        if (target)
        {
            DoTeleport(target.transform.position, teleportType, forceDirection);
        }
    }

    public void DoTeleportToTargetByCategory(string targetCategory, bool random, bool currentRoom, Flag teleportType, int forceDirection = 0)
    {
        InGamePositionTarget target = null;
        if (random)
        {
            target = SingletonMagic<InGamePositionTargetManager>.singleton.GetRandomTargetByCategory(targetCategory, currentRoom, currentRoom ? roomDetector.myRoom : null);
        }
        else
        {
            target = SingletonMagic<InGamePositionTargetManager>.singleton.GetTargetByCategory(targetCategory, currentRoom, currentRoom ? roomDetector.myRoom : null);
        }
        // Unlike the lookup by name, a miss here logs the manager's info as an error.
        if (target)
        {
            DoTeleport(target.transform.position, teleportType, forceDirection);
        }
        else Magic.Helpers.MagicDebug.DebugLogError(SingletonMagic<InGamePositionTargetManager>.singleton.GetInfos());
    }

    public void UpdateTeleport()
    {
        if (!IsTeleporting)
        {
            return;
        }
        if (inTransition)
        {
            // Example: a 0.8 s transition moves the controller once about 0.8 s of deltaTime has
            // passed, then respawnDuration 1 gives another second before EndTeleport; both phases
            // use scaled time.
            if (timer <= 0)
            {
               
                move.TeleportTo(teleportPosition);
               
                if (reappearDirection != 0)
                {
                    // Turns only when the current facing differs from the requested one.
                    if (uturn.GetSpriteDirection() != reappearDirection)
                    {
                        uturn.MeshDirectionChoose(reappearDirection, 0, 1, false, true);
                    }
                }

                // Reached on the same frame as the move, so the end animation starts as the
                // controller appears at its destination.
                animCtrl.SetTrigger(Animator.StringToHash(currentTeleportData.TeleportEndTrigger));
             

                
                timer = currentTeleportData.respawnDuration;
                inTransition = false;
            }
            else timer -= Time.deltaTime;
        }
        else
        {
            if (timer <= 0)
            {
                EndTeleport(true);
            }
            else timer -= Time.deltaTime;
        }
    }

    private void ExecuteActions(GameAction[] actions, float timing)
    {
        // A positive timing schedules the actions through RunAfter; the ?. operator skips a null
        // array in both branches.
        if (timing > 0)
        {
            Magic.Helpers.MagicUtility.RunAfter(() =>
            {
                actions?.Execute(this);
            }, timing);
        }
        else actions?.Execute(this);
    }

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
        if (animCtrl == null)
        {
            animCtrl = controller.GetComponentInChildren<ControllerAnimation>();
        }
        if (roomDetector == null)
        {
            roomDetector = controller.GetComponentInChildren< RoomChangeDetector>();
        }
        if (stateMachine == null)
        {
            stateMachine = controller.GetComponentInChildren<Magic.StateMachine.StateMachine>();
        }
        if(damageReceiver == null)
        {
            damageReceiver = controller.GetComponentInChildren<DamageReceiver>();
        }
        if(uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if(targetManager == null)
        {
            targetManager = controller.GetComponentInChildren<EnemyShootTargetManager>();
        }
    }

  
}
