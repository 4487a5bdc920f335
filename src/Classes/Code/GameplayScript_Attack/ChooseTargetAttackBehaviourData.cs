/*
 * Configures a one-time target choice in an attack, and OnRefactorization copies a non-zero
 * timeOffset into the inherited start timing.
 */
using System;

public class ChooseTargetAttackBehaviourData : OneTimeAttackSubBehaviorData, IRefactorizationCallback
{
	public float timeOffset;
	public TargetingHandlerData targetData;

	public override int uniqueID => 500;
	public override Type neededBehavior => typeof(ChooseTargetAttackBehaviour);

	public void OnRefactorization()
	{
		if (timeOffset != 0)
		{
			this.hasSpecificTiming = true;
			this.beginTime = timeOffset;
		}
	}
}
