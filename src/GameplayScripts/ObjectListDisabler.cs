/*
 * Queues a fixed list of GameObjects to be enabled or disabled through RoomChangeDisabler whenever
 * a RoomChangeDetector announces it will enable or disable. The detector is taken from the
 * controller's children when none is assigned, and Start attaches the two handlers.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;

public class ObjectListDisabler : MagicBehavior
{
    public List<GameObject> allToDisable;
    public RoomChangeDetector roomChangeDetector;

    bool testToggle = false;

    protected override void LinkAllDependencies()
    {
        if (roomChangeDetector == null)
        {
            roomChangeDetector = this.controller.GetComponentInChildren<RoomChangeDetector>();
        }
    }
    public void Start()
    {
        if (roomChangeDetector)
        {
            // Removing before adding keeps each handler attached only once, even if Start runs
            // again.
            roomChangeDetector.OnWillEnable -= OnWillEnable;
            roomChangeDetector.OnWillDisable -= OnWillDisable;
            roomChangeDetector.OnWillEnable += OnWillEnable;
            roomChangeDetector.OnWillDisable += OnWillDisable;
        }
    }

    private void OnWillEnable()
    {
        for (int i = 0; i < allToDisable.Count; i++)
        {
            RoomChangeDisabler.singleton.AddGoToEnableDisable(allToDisable[i], true);
        }
    }

    private void OnWillDisable()
    {
        for (int i = 0; i < allToDisable.Count; i++)
        {
            RoomChangeDisabler.singleton.AddGoToEnableDisable(allToDisable[i], false);
        }
    }
}
