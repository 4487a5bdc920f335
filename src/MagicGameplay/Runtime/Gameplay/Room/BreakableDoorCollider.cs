/*
 * When an object of the configured enemy controller type collides with this collider, its ground
 * roaming is turned around. The controller is looked up on the root of the colliding object.
 * Objects with another type, or without a GroundRoamingHandler, are ignored.
 */
using UnityEngine;

public class BreakableDoorCollider : MagicBehavior
{
	[RegisterControllerCategory]
    public string enemyControllerType = "Enemy";

	protected override void LinkAllDependencies()
	{
	}

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.transform.root.TryGetComponent(out MagicCustomController targetController))
        {
            if (targetController.controllerType == enemyControllerType)
            {
                GroundRoamingHandler gHandler = null;
                // gHandler stays null when the controller has no such behavior, which skips the
                // turn below.
                targetController.TryGetSpecificBehavior(ref gHandler);

                if (gHandler != null)
                {
                    // Turns the roamer around, then calls MoveToTarget with 0.
                    gHandler.ChangeDirection();
                    gHandler.MoveToTarget(0f);
                }
            }
        }

    }
}
