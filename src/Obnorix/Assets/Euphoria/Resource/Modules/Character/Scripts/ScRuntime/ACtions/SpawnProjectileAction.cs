/*
 * Fires a projectile attack from the caller's controller, found by searching up from the caller.
 * It acts only when the controller has both a MultipleProjectileAttackBehavior and a
 * ShootTargetManager. It can swap the bullet first, then passes `projectileData` and `projDamages`
 * to the attack behaviour.
 */
using Magic.Helpers;
using UnityEngine;

public class SpawnProjectileAction : GameAction
{
    public ChangeNextProjectileToUseData changeProjData;
    public MultipleProjectileAttackData projectileData;
    public HandleFloat projDamages = new HandleFloat(0, "projDamages", typeof(SpawnProjectileAction));

    public override void Action(MonoBehaviour actionCaller)
    {
        MagicCustomController controller = actionCaller.GetComponentInParent<MagicCustomController>();

        if (controller != null)
        {
            MultipleProjectileAttackBehavior projectileSpawner = controller.GetSpecificBehaviorOrNull<MultipleProjectileAttackBehavior>();
            ShootTargetManager shootTarget = controller.GetSpecificBehaviorOrNull<ShootTargetManager>();
            // If the controller or either behaviour is missing, nothing happens, and the bullet is
            // left unchanged.
            if (projectileSpawner != null && shootTarget != null)
            {
                if (changeProjData != null)
                {
                    // The swap comes before the attack, so this shot uses the new bullet. The
                    // change stays on the ShootTargetManager after this call.
                    shootTarget.bulletToShoot = changeProjData.bullet;
                }
                projectileSpawner.OnGameAction(projectileData, projDamages);
            }
        }
    }
}
