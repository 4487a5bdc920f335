/*
 * Marks a controller as a repulsor for OverlapRepulsorBehaviour. It exposes the movement, facing,
 * health and fight components and the flag-selected OverlapRepulsorColliderData that the behaviour
 * reads to size and direct its push. SetThisFlags swaps the current data, and EnableCollider
 * toggles the collider.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Magic.Data.Types;
using Vexe.Runtime.Types;
using MagicGame.GameData.Pipeline.Behaviors;

public class OverlapRepulsorCollider : MagicBehavior, IFlagable
{
    public ControllerMovement move;
    public UturnHandler uturn;
    public ClassicHealthManager healthManager;
    public Collider2D repulsorCollider;
    public ClassicFightComponent fight;

    [Serializable]
    public class RepulsionColliderCouple : FlagDataCouple<OverlapRepulsorColliderData>
    {
    }

    [Serializable]
    public class RepulsionColliderFlagToData : FlagToDataList<OverlapRepulsorColliderData, RepulsionColliderCouple>
    {
    }

    public RepulsionColliderFlagToData allData = new RepulsionColliderFlagToData();

    protected void Awake()
    {
        // Uses the data current at Awake; it can only set the collider to trigger, never clear it.
        if (repulsorCollider && allData.CurrentData.setAsTrigger)
        {
            repulsorCollider.isTrigger = true;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.gameObject.GetComponentInChildren<ControllerMovement>();
        }

        if (uturn == null)
        {
            uturn = controller.gameObject.GetComponentInChildren<UturnHandler>();
        }

        if (healthManager == null)
        {
            healthManager = controller.gameObject.GetComponentInChildren<ClassicHealthManager>();
        }

        if (fight == null)
        {
            fight = controller.gameObject.GetComponentInChildren<ClassicFightComponent>();
        }
    }

    public bool AssociatedControllerIsDead()
    {
        // A controller with no health manager is never considered dead.
        if (healthManager == null) return false;
        return healthManager.IsDead;
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public void EnableCollider(bool enable)
    {
        repulsorCollider.enabled = enable;
    }
}
