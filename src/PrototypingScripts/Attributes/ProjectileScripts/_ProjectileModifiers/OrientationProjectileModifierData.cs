/*
 * Asset settings for the orientation modifier: a relative turn or a target direction, applied at
 * once or spread over a time span.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OrientationProjectileModifier", menuName = "Magic Data/Projectiles/Modifiers/Orientation", order = 1)]
public class OrientationProjectileModifierData : ProjectileModifierData
{
    public enum EBehavior
    {
	    ANGLE,
	    ROTATE_TO_DIR
    }
    public EBehavior behavior;
    public override ProjectileModifier AcquireInstance(ProjectileBehavior behavior)
	{
		return new OrientationProjectileModifier(behavior, this);
	}
	public float rotateAngle = 90;
	public Vector2 orientationDirection = Vector2.zero;
	/// <summary>
	/// When true, rotateTime is ignored and the whole rotation happens in one run.
	/// </summary>
	public bool rotateInstant = true;
	public float rotateTime = 1;
}
