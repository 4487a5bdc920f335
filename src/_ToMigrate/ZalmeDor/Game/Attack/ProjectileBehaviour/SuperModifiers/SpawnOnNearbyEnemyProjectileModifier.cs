using Magic.RoomEditor;
using UnityEngine;

/// <summary>
/// Modifier to spawn a projectile on nearby enemies.
/// </summary>
public class SpawnOnNearbyEnemyProjectileModifier : ProjectileSpawnModifier //Has to be used on a projectile with ProjectileFromToSpawnerBehavior
{
    /// <summary>
    /// The type of controller movement.
    /// </summary>
    public enum ControllerMovementType
    {
        Center,
        Bottom,
        Top
    }

    /// <summary>
    /// The type of target lock.
    /// </summary>
    public enum TargetLockType
    {
        Transform,
        Position,
        ControllerMovement
    }

    /// <summary>
    /// The type of target.
    /// </summary>
    [RegisterControllerCategory]
    [Tooltip("Target type by priority")]
    public string targetType;

    /// <summary>
    /// The type of target lock.
    /// </summary>
    public TargetLockType targetLockType;

    /// <summary>
    /// The type of controller movement.
    /// </summary>
    public ControllerMovementType controllerMovementType;

    /// <summary>
    /// The maximum distance at which a target is detected.
    /// </summary>
    public float maxDistDetection = 20f;

    /// <summary>
    /// Inherited method. Not implemented as this modifier doesn't need to interract with the projectile after init.
    /// </summary>
    /// <param name="projController">The projectile MagicCustomController.</param>
    public override void AfterInitProj(MagicCustomController projController)
    {

    }

    /// <summary>
    /// This method is used to modify the trajectory of the projectile.
    /// </summary>
    /// <param name="spawner">The custom controller of the projectile.</param>
    /// <param name="baseTraj">The base trajectory.</param>
    /// <param name="spawnPos">The spawn position.</param>
    /// <param name="transform">The transform.</param>
    public override void ModifyTrajectory(MagicCustomController spawner, ref Vector2 baseTraj, ref Vector2 spawnPos, ref Transform transform)
    {
        Transform goToSpawn = null;
        MagicCustomController target = null;
        PatternDetector patterdetector = null;
        // A local copy of the detection range, used for the whole scan.
        float maxDistDetection = this.maxDistDetection;
        // Starts at the maximum float so the first valid candidate always wins.
        float dist = float.MaxValue;
        CheapList<MagicCustomController> targets = SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByType(targetType);
        float distTargetSpawner = 0;

        // If no controller of this category is registered, nothing changes.
        if (targets == null)
        {
            return;
        }

        // The wall test needs the spawner's PatternDetector. Without one, the spawn stays
        // unchanged.
        if (!spawner.TryGetSpecificBehavior(out patterdetector))
        {
            return;
        }

        int currentIndex = 0;
        int counter = 0;
        MagicCustomController controller;
        while (targets.GetNext(ref currentIndex, ref counter, out controller))
        {
            // Squared 2D distance, so it is compared against the squared range. A range of 20
            // gives a limit of 400.
            distTargetSpawner = ((Vector2)(controller.Transform.position - spawner.transform.position)).sqrMagnitude;
            // Keeps the nearest candidate in range that has no Wall tile between it and the
            // spawner.
            if (distTargetSpawner < dist && distTargetSpawner < maxDistDetection * maxDistDetection
                                         && !patterdetector.HasTileTypesBetweenTwoPoint(
                                             spawner.transform.position,
                                             controller.Transform.position,
                                             TileType.Wall))
            {
                DamageReceiver damageReceiver;
                // The DamageReceiver's transform is preferred over the controller root when one
                // exists.
                if (controller.TryGetSpecificBehavior(out damageReceiver))
                {
                    goToSpawn = damageReceiver.transform;
                }
                else
                {
                    goToSpawn = controller.transform;
                }
                target = controller;
                dist = distTargetSpawner;
            }
        }

        // If no candidate qualified, the spawn stays unchanged.
        if (goToSpawn)
        {
            switch (targetLockType)
            {
                case TargetLockType.Transform:
                    transform = goToSpawn;
                    break;
                case TargetLockType.Position:
                    spawnPos = goToSpawn.position;
                    break;
                case TargetLockType.ControllerMovement:
                    {
                        BaseControllerMovement bMovement = null;
                        // Without a BaseControllerMovement on the target, spawnPos keeps its prior
                        // value.
                        if (target == null || !target.TryGetSpecificBehavior(out bMovement))
                        {
                            break;
                        }

                        switch (controllerMovementType)
                        {
                            case ControllerMovementType.Center:
                                spawnPos = bMovement.GetControllerCenter();
                                break;
                            case ControllerMovementType.Bottom:
                                spawnPos = bMovement.GetControllerBottom();
                                break;
                            case ControllerMovementType.Top:
                                spawnPos = bMovement.GetControllerTop();
                                break;
                        }
                    }

                    break;
            }
        }
    }
}
