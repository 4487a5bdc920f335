/*
 * Finds a DeathManager under the spawned object when linked, logging an error if there is none,
 * and forwards the timeline signal to it.
 */
using UnityEngine;

/// <summary>
/// make the player react to its death
/// </summary>
public class TimelineReactToDeathSignal : MonoBehaviour, INeedLinkFromSpawner
{
    public DeathManager deathManager;
        
    /// <summary>
    /// Calling Link again replaces the stored reference.
    /// </summary>
    public void Link(GameObject target)
    {
        deathManager = target.GetComponentInChildren<DeathManager>();
        if (deathManager == null)
        {
            Debug.LogError("Error getting death manager on " + target);
        }
    }

    public void ReactToDeathSignal()
    {
        deathManager.ReactToDeath();
    }
}
