/*
 * Handles door transitions for its controller. A secret door only deactivates the controller, and
 * EnableInDoor reactivates it later. Any other door returns the controller to PoolManager.
 */
using Magic.RoomEditor;
using UnityEngine;

public class DoorCheckBehavior : MagicBehavior, IDoorDisable
{
    public void DisableInDoor(RoomData roomData, bool isSecret = false)
    {
        if (isSecret)
        {
            controller.gameObject.SetActive(false);
        }
        else
        {
            Magic.Packages.MagicLoading.Runtime.Loading.PoolManager.Release(controller.pooled, false);
        }
    }

    public void EnableInDoor(RoomData roomData)
    {
        controller.gameObject.SetActive(true);
    }

    protected override void LinkAllDependencies()
    {
        
    }
}
