/*
 * Keeps MagicSlicer's boost mode on from Start until at least one player has spawned, and turns it
 * back on whenever no spawned players remain. It changes the mode only on those transitions.
 */
using UnityEngine;

public class BoostWhilePlayerNotSpawned : MonoBehaviour
{
    /// <summary>
    /// Read every frame, so turning it off at runtime brings back the player-based switching.
    /// </summary>
    public bool alwaysBoostMode = false;
    public bool alwaysBoostModeEditor = false;
    // Start is called before the first frame update
    void Start()
    {
        MagicSlicer.BoostMode = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (alwaysBoostMode)
        {
            MagicSlicer.BoostMode = true;
            return;
        }
        if (MagicSlicer.BoostMode)
        {
            if (PlayerSpawner.SpawnedPlayers.Count > 0)
            {
                MagicSlicer.BoostMode = false;   
            }
        }
        else
        {
            if (PlayerSpawner.SpawnedPlayers.Count == 0)
            {
                MagicSlicer.BoostMode = true;
            }
           
        }
    }
}
