/*
 * A combat behavior that stands still. When its flag data sets turnToPlayer, it turns the mesh
 * toward the detected target on each Update, as long as no U-turn is running and one is allowed.
 * It can be chosen only while no U-turn is in progress. Its fixed-update and exit hooks do
 * nothing, and missing references are looked up in the controller's children.
 */
using System;
using UnityEngine;

public class StaticCombatBehaviour : CombatBehavior
{
    public CustomFlagToData allData = new CustomFlagToData();
    [Serializable]
    public class CustomFlagToData : FlagToDataList<StaticCombatBehaviourData, Couple> { }
    [Serializable]
    public class Couple : FlagDataCouple<StaticCombatBehaviourData> { }

    public UturnHandler uturn;
    public PlayerDetectorBehavior playerDetect;
    public override bool CanChoose()
    {
        return !uturn.IsPerformingUturn();
    }

    public override void CombatFixedUpdate()
    {
    }

    public override void CombatUpdate()
    {
        if (allData.CurrentData.turnToPlayer
            && playerDetect.CurrentTarget
            && !uturn.IsPerformingUturn()
            && uturn.CanPerformUturn)
        {
            // Mathf.Sign returns 1 for a zero difference, so a target directly above or below
            // counts as being on the positive x side.
            uturn.MeshDirectionChoose(Mathf.Sign(playerDetect.CurrentTarget.Transform.position.x - playerDetect.controller.Transform.position.x), 0, 0);
        }
    }

    public override void ExitBehaviour()
    {
    }

    protected override void LinkAllDependencies()
    {
        if (uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
        if (playerDetect == null)
        {
            playerDetect = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }
    }
}
