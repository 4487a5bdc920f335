/*
 * After a projectile is initialized, adds flagsToAdd to its controller, or removes them when
 * addFlags is false. The trajectory and spawn position are left untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddFlagProjectileSpawnModifier :ProjectileSpawnModifier
{
    public bool addFlags = true;
    public List<Flag> flagsToAdd;
    public override void AfterInitProj(MagicCustomController projController)
    {
        if (projController != null)
            AddFlags(projController);
    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos,
        ref Transform transform)
    {
    }

    private void AddFlags(MagicCustomController controller)
    {
        if (addFlags)
        {
            if (controller != null)
                controller.AddFlags(flagsToAdd); 
        }
        else
        {
            // Reached only through AfterInitProj, which already rejects a null controller.
            controller.RemoveFlags(flagsToAdd);
        }
    }

}
