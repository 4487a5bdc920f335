using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// Received from context with ProjectileFXData during full attack process
/// </summary>
public class ProjectileFXBehavior : GenericAttackBehavior
{
    /// <summary>
    /// The shoot target manager.
    /// </summary>
    public ShootTargetManager shootTarget;

    /// <summary>
    /// This method is used to link all the dependencies.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if(shootTarget == null)
        {
            // The children are searched only when shootTarget was not assigned beforehand.
            shootTarget = controller.transform.GetComponentInChildren<ShootTargetManager>();
        }
    }

    /// <summary>
    /// This method is used to move to the projectile.
    /// </summary>
    public void GoToProjectile()
    {

    }

    /// <summary>
    /// This method is used to perform an action when the attack starts.
    /// </summary>
    /// <param name="data">The AttackSubBehaviorData received.</param>
    /// <param name="atk">The Attack that reach this behavior.</param>
    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        // data must be a ProjectileFXData whose toSpawn list is not null.
        ProjectileFXData projFxData = data as ProjectileFXData;
        foreach (var fx in projFxData.toSpawn)
        {
            SpawnFX(fx);
        }
    }

    /// <summary>
    /// This method is used to spawn an FX.
    /// </summary>
    /// <param name="fx">The FX to spawn.</param>
    private void SpawnFX(MagicAsset fx)
    {
        // Null assets and assets with an invalid runtime key are skipped.
        if (fx == null || !fx.RuntimeKeyIsValid())
        {
            return;
        }
        ControllerMovement cMovent = null;
        ControllerAnimation cAnim = null;
        controller.TryGetSpecificBehavior(out cMovent);
        controller.TryGetSpecificBehavior(out cAnim);

        // The last shot direction sets both the FX position and its z rotation, so the FX lines up
        // with the projectile.
        Vector2 proj_dir = shootTarget.LastDir;
        Vector2 fx_pos = shootTarget.GetShootSpawnPos(proj_dir);
        FxSpawner.SpawnFx(fx, fx_pos, Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(proj_dir)), true, cMovent, cAnim);
    }
}
