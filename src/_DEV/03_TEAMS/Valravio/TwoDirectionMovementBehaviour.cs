/*
 * Adds a sideways motion to a straight-moving projectile. Each fixed step it adds a push
 * perpendicular to the travel direction, sized by the change in an animation curve since the
 * previous step, then runs the base one-direction movement. The current data entry in
 * allTwoDirData sets the curve, its duration, its amplitude and what happens after the duration
 * ends.
 */
using System;
using Magic.Helpers;
using UnityEngine;

/// <summary>
/// Basic projectile that inherits from OneDirectionMovementBehavior
/// </summary>
public class TwoDirectionMovementBehaviour : OneDirectionMovementBehavior
{
	#region Fields

	[Serializable]
	public class TwoDirectionMoveCouple : FlagDataCouple<TwoDirectionMovementData>
	{}

	[Serializable]
	public class TwoDirectionMoveFlagToData : FlagToDataList<TwoDirectionMovementData, TwoDirectionMoveCouple>
	{}
	public TwoDirectionMoveFlagToData allTwoDirData = new TwoDirectionMoveFlagToData();

	private float lastMovementRatio;
	#endregion

	#region Methods

	public override void OnFixedUpdate()
	{
		float verticalMoveRatio = GetVerticalMoveRatio();
		// Perpendicular turns the direction 90 degrees counter-clockwise, and -sign(x) flips it
		// for leftward travel, so (1, 0) and (-1, 0) both give (0, -1) before scaling.
		var VerticalMove =
			Vector2.Perpendicular(Direction.normalized) * -Mathf.Sign(Direction.x) // Angle
			* allTwoDirData.CurrentData.amplitude * verticalMoveRatio; // Speed
		AddMovement(VerticalMove);
		base.OnFixedUpdate();
	}

	/// <summary>
	/// Returns the variation of the curve ratio since the previous call
	/// </summary>
	protected float GetVerticalMoveRatio()
	{
		// Without a positive maxDuration the curve is never read and the ratio stays 1, so after
		// the first call the returned difference is 0.
		float ratio = 1;
		if (allTwoDirData.CurrentData.maxDuration > 0)
		{
			switch (allTwoDirData.CurrentData.endDurationMovement)
			{
				case OneDirectionMovementData.EndDurationMovement.None:
					// None: past maxDuration the ratio drops to 0, giving one last difference and
					// then none.
					ratio = timeSinceUp > allTwoDirData.CurrentData.maxDuration
						? 0
						: allTwoDirData.CurrentData.curveMove.Evaluate(
							timeSinceUp / allTwoDirData.CurrentData.maxDuration);
					break;

				case OneDirectionMovementData.EndDurationMovement.KeepLastSpeed:
					// KeepLastSpeed: after maxDuration the curve is read at times beyond 1, so its
					// value there depends on the curve's wrap settings.
					ratio = allTwoDirData.CurrentData.curveMove.Evaluate(
						timeSinceUp / allTwoDirData.CurrentData.maxDuration);
					break;

				case OneDirectionMovementData.EndDurationMovement.Loop:
					ratio =
						allTwoDirData.CurrentData.curveMove.Evaluate(
							timeSinceUp / allTwoDirData.CurrentData.maxDuration % 1);
					break;

				case OneDirectionMovementData.EndDurationMovement.ReverseLoop:
					// ReverseLoop: PingPong runs the time from 0 to 1 and back, so 1.5 reads the
					// curve at 0.5 on the way back.
					ratio = allTwoDirData.CurrentData.curveMove.Evaluate(
						Mathf.PingPong(timeSinceUp / allTwoDirData.CurrentData.maxDuration, 1));
					break;
			}

			// On the first step the previous ratio is set to the current one, so the first
			// difference is 0 instead of a jump from an old value.
			if (timeSinceUp == 0)
				lastMovementRatio = ratio;
		}

		// Previous minus current: a rising curve gives a negative value, which reverses the push
		// in OnFixedUpdate.
		float dif = lastMovementRatio - ratio;
		lastMovementRatio = ratio;


		return dif;
	}
	protected override void LinkAllDependencies()
	{
		base.LinkAllDependencies();
	}
	#endregion
}
