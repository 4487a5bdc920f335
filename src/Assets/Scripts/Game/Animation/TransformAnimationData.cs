/*
 * Settings for a curve-driven transform animation: scale, X/Y position and rotation curves, a wrap
 * mode, a duration and two random offset values.
 */
using UnityEngine;


public class TransformAnimationData : MagicAnimationData
{
    [Tooltip("Curve to control the object scale (x=y=z) over time ")]
	public float randomAnimationOffset;
	
	public AnimationCurve scaleOverTime;
	public AnimationCurve posXOverTime;
	public AnimationCurve posYoverTime;
	public AnimationCurve rotationOverTime;
	
	public WrapMode WrapMode;
	public float transformAnimDuration;
	public float randomAnimationDurationOffset;
}
