/// <summary>
/// Modifier to override the movement of the projectile.
/// </summary>
public class OverrideMovementProjectileSpawnModifier : ProjectileSpawnModifier
{
    /// <summary>
    /// Override the HCanMove field of base movement with the set value;
    /// </summary>
    public bool setCanMove = true;

    public override void AfterInitProj(MagicCustomController projController)
    {
        BaseControllerMovement move = null;
        // If the projectile has no BaseControllerMovement, the override is skipped silently.
        projController.TryGetSpecificBehavior(out move);

        if(move == null)
        {
            return;
        }

        // The override applies to the movement once the projectile is initialized.
        move.SetCanMoveOverride(setCanMove);
    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref UnityEngine.Vector2 baseTraj, ref UnityEngine.Vector2 spawnPos, ref UnityEngine.Transform transform)
    {
        
    }
}
