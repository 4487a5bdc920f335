/*
 * Collects candidate targets for the owner and selects a best one, using data chosen by the
 * current flags. CollectTargets clears both results and runs each find condition in order on one
 * shared list. It then lets the optional chooser set BestTarget. SetThisFlags switches which data
 * the parameterless CollectTargets uses. Target is a struct pairing a GameObject with its
 * controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetingHandler : MagicBehavior, IFlagable
{
    [Serializable]
    public class TargetingHandlerDataCouple : FlagDataCouple<TargetingHandlerData> { }
    [Serializable]
    public class TargetingHandlerFlagToData : FlagToDataList<TargetingHandlerData, TargetingHandlerDataCouple> { }

    public TargetingHandlerFlagToData allTargetingDatas = new TargetingHandlerFlagToData();

    public BaseControllerMovement moveHandler;

    /// <summary>
    /// Conditions mutate this list through ref. CurrentTargets returns the same live list, so the
    /// next collection changes what callers hold.
    /// </summary>
    private List<Target> currentTargets = new List<Target>();
    public List<Target> CurrentTargets { get => currentTargets; }

    private Target bestTarget;
    /// <summary>
    /// Target is a struct, so the getter returns a copy and callers cannot change the stored best
    /// target through it.
    /// </summary>
    public Target BestTarget { get => bestTarget; }

    //Try to find target for TargetFindCondition in data and then choose best one with data TargetChooser.
    //Result is available in CurrentTargets and BestTarget.
    public void CollectTargets(TargetingHandlerData targetingHandlerData)
    {
        CurrentTargets.Clear();
        bestTarget.Reset();

        // Condition order matters: a filter placed before any adder sees an empty list and has no
        // effect.
        foreach (var findCondition in targetingHandlerData.findConditions)
        {
            findCondition.FillTargets(this, ref currentTargets);
        }

        // Without a chooser, BestTarget stays reset even when candidates exist.
        targetingHandlerData.bestTargetChooser?.ChooseTarget(this, CurrentTargets, ref bestTarget);
    }

    public void CollectTargets()
    {
        CollectTargets(allTargetingDatas.CurrentData);
    }


    public Vector3 GetCenter()
    {
        return moveHandler.GetControllerCenter();
    }

    public virtual void SetThisFlags(List<Flag> flags)
    {
        allTargetingDatas.RefreshCurrentDataFromFlags(flags);
    }

    public struct Target
    {
        public GameObject objectTarget;
        public MagicCustomController controllerTarget;

        public Target(GameObject go, MagicCustomController controller)
        {
            objectTarget = go;
            controllerTarget = controller;
        }

        public void Reset()
        {
            objectTarget = null;
            controllerTarget = null;
        }

        /// <summary>
        /// Falls back from the movement center to the object position, then to the world origin
        /// when both are missing.
        /// </summary>
        public Vector3 GetTargetCenter()
        {
            if (controllerTarget != null)
            {
                BaseControllerMovement movement = null;
                if (controllerTarget.TryGetSpecificBehavior(ref movement))
                {
                    return movement.GetControllerCenter();
                }
            }

            if (objectTarget != null)
            {
                return objectTarget.transform.position;
            }

            return Vector3.zero;
        }
    }

    protected override void LinkAllDependencies()
    {
        if (moveHandler == null)
        {
            moveHandler = transform.root.GetComponentInChildren<BaseControllerMovement>();
        }
    }
}
