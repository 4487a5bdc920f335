/*
 * Checks that a MagicCustomController passes each lifecycle call of the engine loop on to the
 * behaviors under it. A probe behavior records the name of every call it gets, in order. Each test
 * builds a controller through Room.Controller, drives it with EngineLoop and compares the recorded
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ControllerLifecycleTests : EngineTest
{
    /// <summary>
    /// Each test gets its managers object from Room.Managers before any controller is built.
    /// </summary>
    public ControllerLifecycleTests()
    {
        Room.Managers();
    }

    /// <summary>
    /// Implements every lifecycle interface and appends one fixed name per call, so the order of
    /// calls can be compared as a list of strings.
    /// </summary>
    public class LifecycleProbe : MagicBehavior, IOnAwake, IOnStart, IOnEnable, IOnDisable, IOnDestroy, IOnUpdate, IOnLateUpdate, IOnFixedUpdate
    {
        public List<string> calls = new List<string>();

        protected override void LinkAllDependencies()
        {
        }

        public void OnAwake() => calls.Add("Awake");
        public void OnStart() => calls.Add("Start");
        public void OnEnableBehavior() => calls.Add("Enable");
        public void OnDisableBehavior() => calls.Add("Disable");
        public void OnDestroyBehavior() => calls.Add("Destroy");
        public void OnUpdate() => calls.Add("Update");
        public void OnLateUpdate() => calls.Add("LateUpdate");
        public void OnFixedUpdate() => calls.Add("FixedUpdate");
    }

    [Fact]
    public void TheControllerHandsItsBehaviorsEveryCallOfTheLoop()
    {
        Room.Camera();
        MagicCustomController controller = Room.Controller("Player", "None", typeof(LifecycleProbe));
        // Inactive objects are included in the search because the controller is only activated
        // below.
        LifecycleProbe probe = controller.GetComponentInChildren<LifecycleProbe>(true);
        Assert.Same(controller, probe.controller);

        controller.gameObject.SetActive(true);
        Assert.Equal(new[] { "Awake", "Enable" }, probe.calls);

        // By the exact comparison, one step gives Start, Update and LateUpdate but no FixedUpdate;
        // the 0.05 s run that follows must bring at least one.
        EngineLoop.Step();
        Assert.Equal(new[] { "Awake", "Enable", "Start", "Update", "LateUpdate" }, probe.calls);
        EngineLoop.Run(0.05f);
        Assert.Contains("FixedUpdate", probe.calls);

        // Clearing first means the last two entries after destruction can only come from the
        // destroy step: Disable, then Destroy.
        probe.calls.Clear();
        Object.Destroy(controller.gameObject);
        EngineLoop.Step();
        Assert.Equal("Disable", probe.calls[probe.calls.Count - 2]);
        Assert.Equal("Destroy", probe.calls[probe.calls.Count - 1]);
    }

    [Fact]
    public void AControllerThatDoesNoUpdatesStillGetsEnabled()
    {
        Room.Camera();
        MagicCustomController controller = Room.Controller("Enemy", "None", typeof(LifecycleProbe));
        LifecycleProbe probe = controller.GetComponentInChildren<LifecycleProbe>(true);
        controller.gameObject.SetActive(true);
        // Updates are switched off only after activation, so Awake and Enable have already run;
        // Start must still arrive although no Update or FixedUpdate does.
        controller.DoUpdates = false;

        EngineLoop.Run(0.1f);

        Assert.DoesNotContain("Update", probe.calls);
        Assert.DoesNotContain("FixedUpdate", probe.calls);
        Assert.Contains("Start", probe.calls);
    }

    [Fact]
    public void AnInstanceOfTheControllerGetsItsOwnBehaviors()
    {
        Room.Camera();
        MagicCustomController prefab = Room.Controller("Enemy", "None", typeof(LifecycleProbe));

        MagicCustomController copy = Object.Instantiate(prefab.gameObject).GetComponent<MagicCustomController>();
        copy.gameObject.SetActive(true);

        LifecycleProbe probe = copy.GetComponentInChildren<LifecycleProbe>();
        Assert.Same(copy, probe.controller);
        LifecycleProbe found = null;
        Assert.True(copy.TryGetSpecificBehaviorExactClass(ref found));
        Assert.Same(probe, found);
        Assert.Equal(new[] { "Awake", "Enable" }, probe.calls);
        // The prefab was never activated, so its own probe must have recorded nothing while the
        // copy got Awake and Enable.
        Assert.Empty(prefab.GetComponentInChildren<LifecycleProbe>(true).calls);
    }
}
