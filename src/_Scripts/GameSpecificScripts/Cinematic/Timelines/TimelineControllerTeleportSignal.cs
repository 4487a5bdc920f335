/*
 * Moves the linked object to teleportTo's x and y when a timeline signal calls Teleport.
 */
using UnityEngine;

public class TimelineControllerTeleportSignal : MonoBehaviour, INeedLinkFromSpawner
{
    public GameObject toTeleport;
    public GameObject teleportTo;

    public void Link(GameObject target)
    {
        toTeleport = target;
    }

    public void Teleport()
    {
        if (toTeleport && teleportTo)
        {
            Vector3 newLoc = teleportTo.transform.position;
            // The object keeps its own z, so its depth does not change.
            newLoc.z = toTeleport.transform.position.z;
            toTeleport.transform.position = newLoc;
        }
    }
}
