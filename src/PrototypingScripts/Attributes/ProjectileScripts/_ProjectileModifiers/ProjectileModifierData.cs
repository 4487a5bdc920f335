/*
 * Shared timing settings for projectile modifiers, plus the factory that creates each one's
 * runtime instance.
 */
using UnityEngine;
public abstract class ProjectileModifierData : GameData
{
    public enum EType
    {
		ONE_TIME, KEEP_EXECUTING
    }
	public EType type;
	public float executeAfter;
	public float startTime;
	public bool hasEndTime = true;
	public float endTime;
	public abstract ProjectileModifier AcquireInstance(ProjectileBehavior behavior);
}
