/*
 * When an attack starts, sets the ShootTargetManager's next bullet to the asset held in the
 * attack's ChangeNextProjectileToUseData. Without a manager it does nothing.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class ChangeNextProjectileToUse : GenericAttackBehavior
{
    public ShootTargetManager shootTarget;
    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        
        if (shootTarget)
        {
            // data must be a ChangeNextProjectileToUseData; that data class names this behavior as
            // the one it needs.
            shootTarget.bulletToShoot = (data as ChangeNextProjectileToUseData).bullet;   
        }
    }
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (shootTarget == null)
        {
            shootTarget = controller.GetComponentInChildren<ShootTargetManager>();
        }
    }
}
