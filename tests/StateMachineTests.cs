/*
 * Builds a small hierarchical state machine on a controller and checks entry into the initial
 * state, transitions between nested states, refusal by a state that will not exit, forced
 * transitions and the global change lock. States sit in a flat list whose indexes serve as the IDs
 * that parent and child links point at. The machine is stepped once after activation so that it
 * enters its initial state before any test transitions it.
 */
using System.Collections.Generic;
using Magic.StateMachine;
using UnityEngine;
using Xunit;

public class StateMachineTests : EngineTest
{
    public StateMachineTests()
    {
        Room.Managers();
    }

    /// <summary>
    /// Refuses every exit, so only a forced transition can leave it.
    /// </summary>
    public class HoldingState : EmptyState
    {
        public override bool CanExitState(string nextStateTag) => false;
    }

    /// <summary>
    /// Links a state to its machine and to its parent's index; the parent's childstatesID must list
    /// this state's index as well.
    /// </summary>
    private static EmptyState Child(StateMachine machine, EmptyState state, int parent, params string[] tags)
    {
        state.stateMachine = machine;
        state.parentStateID = parent;
        state.tags = new List<string>(tags);
        return state;
    }

    // Base > (Idle, Move > Dash, Stun)
    private static StateMachine Machine()
    {
        Room.Camera();
        MagicCustomController controller = Room.Controller("Player", "None", typeof(StateMachine));
        StateMachine machine = controller.GetComponentInChildren<StateMachine>(true);
        // Index 0 is the root. Its children 1, 2 and 4 are the indexes the Adds below give Idle,
        // NormalMovement and Stun, and Dash lands at 3 under NormalMovement, so reordering the
        // Adds breaks these links.
        machine.allStates[0].stateMachine = machine;
        machine.allStates[0].tags = new List<string> { StateNames.Base };
        machine.allStates[0].childstatesID = new List<int> { 1, 2, 4 };
        machine.allStates.Add(Child(machine, new EmptyState(), 0, "Idle"));
        machine.allStates.Add(Child(machine, new EmptyState(), 0, StateNames.NormalMovement));
        machine.allStates[2].childstatesID = new List<int> { 3 };
        machine.allStates.Add(Child(machine, new EmptyState(), 2, StateNames.Dash));
        machine.allStates.Add(Child(machine, new HoldingState(), 0, StateNames.Stun));
        machine.initialStateTag = "Idle";
        controller.gameObject.SetActive(true);
        // One step after activation lets the machine enter Idle.
        EngineLoop.Step();
        return machine;
    }

    [Fact]
    public void TheMachineEntersItsInitialStateAndChangesState()
    {
        StateMachine machine = Machine();
        Assert.True(machine.IsStateActive("Idle"));
        Assert.True(machine.IsStateActive(StateNames.Base));

        // Entering Dash also activates its parent NormalMovement, and the lowest active tag is the
        // deepest state, Dash.
        machine.TransitionTo(StateNames.Dash);
        Assert.True(machine.IsStateActive(StateNames.Dash));
        Assert.True(machine.IsStateActive(StateNames.NormalMovement));
        Assert.False(machine.IsStateActive("Idle"));
        Assert.Equal("Idle", machine.GetPreviousStateName());
        Assert.Equal(StateNames.Dash, machine.GetLowestActiveStateTag());

        // Going back to Idle leaves both Dash and its parent.
        machine.TransitionTo("Idle");
        Assert.True(machine.IsStateActive("Idle"));
        Assert.False(machine.IsStateActive(StateNames.Dash));
        Assert.False(machine.IsStateActive(StateNames.NormalMovement));
    }

    [Fact]
    public void AStateThatWillNotLeaveHoldsUnlessTheChangeIsForced()
    {
        StateMachine machine = Machine();
        machine.TransitionTo(StateNames.Stun);
        Assert.True(machine.IsStateActive(StateNames.Stun));

        machine.TransitionTo("Idle");
        Assert.True(machine.IsStateActive(StateNames.Stun));

        // Forcing the transition overrides the HoldingState's refusal.
        machine.TransitionTo("Idle", forceTransition: true);
        Assert.True(machine.IsStateActive("Idle"));
        Assert.False(machine.IsStateActive(StateNames.Stun));
    }

    [Fact]
    public void NoStateChangesWhileTheMachineMayNotChangeState()
    {
        StateMachine machine = Machine();
        // While this is off, even a plain transition is ignored and Idle stays active.
        machine.GlobalCanChangeState = false;

        machine.TransitionTo(StateNames.Dash);

        Assert.True(machine.IsStateActive("Idle"));
        Assert.False(machine.IsStateActive(StateNames.Dash));
    }
}
