/*
 * At attack start, spawns the data's effect asset once. If an FXEmitter exists anywhere under the
 * controller's root, it instantiates the effect by asset name. Otherwise FxSpawner places it at
 * the controller's centre and passes the movement and animation components along.
 */
using Magic.Helpers;
using UnityEngine;
using MagicLoading;

public class SpawnFxOnAttackBehavior : GenericAttackBehavior
{
    public ControllerMovement move = null;
    public ControllerAnimation ca = null;
    public ShootTargetManager shoot = null;

    public override void OnAtkStart(AttackSubBehaviorData data, Attack atk)
    {
        base.OnAtkStart(data, atk);
        var fx = (SpawnFxAttackData)data;
        if (fx)
        {
            FXEmitter fxEmitter = controller.transform.root.GetComponentInChildren<FXEmitter>();
            if (fxEmitter)
            {
                fxEmitter.InstantiateFX(fx.toLoad, fx.toLoad.AssetName);
            }
            else
            {
                // With a ShootTargetManager, the effect is rotated about z by the angle derived
                // from its last direction. Without one it gets no rotation.
                FxSpawner.SpawnFx(fx.toLoad, move.GetControllerCenter(), shoot != null ? Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(shoot.LastDir)) : Quaternion.identity, true, move, ca);
            }
        }

    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (move == null)
            move = controller.GetComponentInChildren<ControllerMovement>();
        if (shoot == null)
            shoot = controller.GetComponentInChildren<ShootTargetManager>();
        if (ca == null)
            ca = controller.GetComponentInChildren<ControllerAnimation>();
    }

}
