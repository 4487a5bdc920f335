/// <summary>
/// Refreshes the spawner's targets just before a projectile is placed. Both ModifyTrajectory
/// overloads ask its TargetingHandler to collect targets again, with targetingData when set and the
/// handler's default otherwise, and leave trajectory and position unchanged. The overload with
/// hasTarget sets it to true when the new best target has a controller, and never back to false.
/// </summary>
public class TargetRefreshProjectileSpawnModifier : ProjectileSpawnModifier
{
	public TargetingHandlerData targetingData;

	public override void ModifyTrajectory(MagicCustomController spawner, ref UnityEngine.Vector2 baseTraj, ref UnityEngine.Vector2 spawnPos, ref UnityEngine.Transform transform)
	{
		if (spawner.TryGetSpecificBehavior(out TargetingHandler targetingHandler))
		{
			if(targetingData == null)
				targetingHandler.CollectTargets();
			else
				targetingHandler.CollectTargets(targetingData);
		}
	}

	public override void ModifyTrajectory(MagicCustomController spawner, ref UnityEngine.Vector2 baseTraj, ref UnityEngine.Vector2 spawnPos, ref UnityEngine.Transform transform, ref bool hasTarget)
	{
		if (spawner.TryGetSpecificBehavior(out TargetingHandler targetingHandler))
		{
			if (targetingData == null)
				targetingHandler.CollectTargets();
			else
				targetingHandler.CollectTargets(targetingData);
			
			if (targetingHandler.BestTarget.controllerTarget != null)
			{
				hasTarget = true;
			}
		}
	}

	public override void AfterInitProj(MagicCustomController projController)
	{}
}
