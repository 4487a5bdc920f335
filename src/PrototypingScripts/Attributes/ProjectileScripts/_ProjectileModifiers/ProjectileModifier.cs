/*
 * Base runtime modifier, made by its data asset for one projectile. OnUpdate adds up the frame
 * times and decides from the data's type whether to call Execute. ONE_TIME calls it once, and
 * KEEP_EXECUTING calls it on every update within its time window.
 */
using UnityEngine;

public abstract class ProjectileModifier
{
	protected float ElapsedTime => elapsedTime;
	/// <summary>
	/// Time measured from the point the modifier became eligible. Example: KEEP_EXECUTING with
	/// startTime 2 at elapsed 2.5 gives 0.5.
	/// </summary>
	protected float TimeSinceExecution => ElapsedTime - (data.type == ProjectileModifierData.EType.KEEP_EXECUTING ? data.startTime : data.executeAfter);
	protected ProjectileModifierData Data => data;
	protected ProjectileBehavior LinkedProjBehavior => linkedBehavior;
	private float elapsedTime;
	private bool isExecuted;
	private ProjectileBehavior linkedBehavior;
	private ProjectileModifierData data;
	protected abstract void Execute(float deltaTime);
	public ProjectileModifier(ProjectileBehavior behavior, ProjectileModifierData modifierData)
	{
		linkedBehavior = behavior;
		data = modifierData;
	}
	public void OnUpdate(float time)
	{
		elapsedTime += time;

		switch (data.type)
		{
			case ProjectileModifierData.EType.ONE_TIME:
				// This fires on the first update whose accumulated time reaches executeAfter, even
				// if that update overshoots it.
				if (!isExecuted && elapsedTime >= data.executeAfter)
				{
					Execute(time);
					isExecuted = true;
				}
				break;
			case ProjectileModifierData.EType.KEEP_EXECUTING:
				if (data.startTime <= elapsedTime)
				{
					// The window includes endTime. With hasEndTime false, Execute keeps running
					// for as long as updates arrive.
					if(!data.hasEndTime || elapsedTime <= data.endTime)
					{
						Execute(time);
					}
				}
				break;
		}
	}
}
