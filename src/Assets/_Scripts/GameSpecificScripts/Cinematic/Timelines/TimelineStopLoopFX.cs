/*
 * Turns off looping on a particle system so it ends after its current cycle. Link fills an
 * unassigned reference from the spawned object's children.
 */
using UnityEngine;

public class TimelineStopLoopFX : MonoBehaviour, INeedLinkFromSpawner
{
    public ParticleSystem particles;
    public void StopLoop()
    {
        ParticleSystem.MainModule main =  particles.main;
        main.loop = false;
    }

    public void Link(GameObject target)
    {
        if (particles == null)
        {
            particles = target.GetComponentInChildren<ParticleSystem>();
        }
    }
}
