using UnityEngine;

public class TwoDirectionMovementData : GameData
{
	public OneDirectionMovementData.EndDurationMovement endDurationMovement; // Si je suis au bout de la séquence que je veux jouer, que faire?
	/// <summary>
	/// Any value &lt;= 0 disables the curve and the ratio stays 1.
	/// </summary>
	public float maxDuration = -1;
	public float amplitude = 1;
	/// <summary>
	/// A flat curve at 1 produces no sideways drift.
	/// </summary>
	public AnimationCurve curveMove = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
}
