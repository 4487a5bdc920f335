using UnityEngine;

/// <summary>
/// Teleports every spawned player to the target on a timeline signal.
/// </summary>
public class TimelineTeleportPlayerSignal : MonoBehaviour
{
    public GameObject target;
    
    public void Teleport()
    {
        if (PlayerSpawner.SpawnedPlayers.Count > 0)
        {
            for(int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
            {
                // Every player is sent to the same point.
                PlayerSpawner.SpawnedPlayers[i].TeleportTo(target.transform.position);
            }
        }
    }
}
