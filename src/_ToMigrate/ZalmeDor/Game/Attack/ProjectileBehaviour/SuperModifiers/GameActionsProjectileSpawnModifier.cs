/// <summary>
/// Once the projectile is initialized, runs each assigned game action on its first behavior,
/// skipping empty slots; the trajectory and spawn position are left unchanged.
/// </summary>
public class GameActionsProjectileSpawnModifier : ProjectileSpawnModifier
{
    public GameAction[] actionsToPlay;
    public override void AfterInitProj(MagicCustomController projController)
    {
        for (int i = 0; i < actionsToPlay.Length; i++)
        {
            if (actionsToPlay[i])
            {
                // Index zero needs at least one entry in allBehaviors, or this call throws.
                actionsToPlay[i].Action(projController.allBehaviors[0]);
            }
        }
    }

    public override void ModifyTrajectory(MagicCustomController spawner, ref UnityEngine.Vector2 baseTraj, ref UnityEngine.Vector2 spawnPos, ref UnityEngine.Transform transform)
    {
        
    }
}
