/*
 * Forwards every 2D collision this object enters to the charge behavior, which is looked up among
 * the controller's children when not set in the inspector.
 */
using UnityEngine;

public class BounceOnChargeBehavior : MagicBehavior
{
    public FlyingChargeToPlayerWallReboundBehaviour chargeBehavior;

    protected override void LinkAllDependencies()
    {
        if (chargeBehavior == null)
        {
            chargeBehavior = controller.GetComponentInChildren<FlyingChargeToPlayerWallReboundBehaviour>();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        chargeBehavior.OnHitWall(collision);
    }
}
