/*
 * Runs the combat loop once a player is detected. OnUpdate waits until the detector reports at
 * least one player. From then on, each frame it checks ShouldExitCombat, runs the combat
 * behaviour's update and, when the behaviour allows it, lets the handler pick a decision.
 * OnFixedUpdate only forwards while engaged. The shouldUpdate field is the shared switch: enabling
 * resets it and an exit clears it, which sends the loop back to waiting.
 */
using UnityEngine;

public class CombatBehaviorUpdater : MagicBehavior, IOnEnable, IOnUpdate, IOnFixedUpdate
{
    public CombatBehaviorHandler myCombatBehaviorH;
    public PlayerDetectorBehavior playerD;

    private bool shouldUpdate = false;

    protected override void LinkAllDependencies()
    {
        if (myCombatBehaviorH == null)
            myCombatBehaviorH = controller.GetComponentInChildren<CombatBehaviorHandler>();
        if (playerD == null)
            playerD = controller.GetComponentInChildren<PlayerDetectorBehavior>();
    }

    public void OnEnableBehavior()
    {
        myCombatBehaviorH.InitCombatBehaviour();
        shouldUpdate = false;
    }

    public void OnUpdate()
    {
        if (!shouldUpdate)
        {
            // The frame that detects a player only arms the loop; combat work starts on the next
            // frame.
            if (playerD.CurrentState == PlayerDetectorBehavior.State.AtLeastOne)
                shouldUpdate = true;
            return;
        }
        if (myCombatBehaviorH.ShouldExitCombat(playerD.CurrentTarget))
        {
            shouldUpdate = false;
            return;
        }
        myCombatBehaviorH.myCombatBehavior.CombatUpdate();

        if (myCombatBehaviorH.myCombatBehavior.CanChoose())
            myCombatBehaviorH.CheckPossibleDecision(playerD.CurrentTarget);
    }

    public void OnFixedUpdate()
    {
        if (!shouldUpdate)
            return;
        myCombatBehaviorH.myCombatBehavior.CombatFixedUpdate();
    }
}
