using Magic.StateMachine;
using UnityEngine;

/// <summary>
/// Moves every spawned player to a state on a timeline signal.
/// </summary>
public class TimelinePlayerStateSignal : MonoBehaviour
{
    /// <summary>
    /// Sends stateName to every spawned player that has a StateMachine. Players without one are
    /// skipped.
    /// </summary>
    public void TransitionTo(string stateName)
    {
        if (PlayerSpawner.SpawnedPlayers.Count > 0)
        {
            for (int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
            {
                StateMachine stateMachine = null;
                if (PlayerSpawner.SpawnedPlayers[i].controller.TryGetSpecificBehavior<StateMachine>(ref stateMachine))
                {
                    stateMachine.TransitionTo(stateName);
                }
            }
        }
    }
}
