/*
 * Two target-choosing strategies that pick a target by straight-line distance from the targeting
 * handler's center, nearest or farthest depending on the behaviour field. One sorts the handler's
 * CurrentTargets list in place and takes its first entry. The other scans the given potential
 * targets once and keeps the best one it finds.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

public class DistanceSortTargetChooser : TargetChooser
{
	public enum EBehaviour
	{
		CLOSEST,
		FAREST
	}

	public EBehaviour behaviour;

	TargetingHandler handler = null;

	/// <summary>
	/// Comparison for List.Sort. It returns -1 when x is nearer than y under CLOSEST and flips the
	/// sign under FAREST, so index 0 ends up holding the wanted target. Equal distances give 0. It
	/// reads the handler field, which ChooseTarget sets before sorting.
	/// </summary>
	private int CompareTargetByDistance(TargetingHandler.Target x, TargetingHandler.Target y)
	{
		if (
			Vector3.Distance(handler.GetCenter(), x.objectTarget.transform.position)
			<
			Vector3.Distance(handler.GetCenter(), y.objectTarget.transform.position)
		)
		{
			if (behaviour == EBehaviour.CLOSEST)
			{
				return -1;
			}
			else
				return 1;
		}
		else if (
			Vector3.Distance(handler.GetCenter(), x.objectTarget.transform.position)
			>
			Vector3.Distance(handler.GetCenter(), y.objectTarget.transform.position)
		)
		{
			if (behaviour == EBehaviour.CLOSEST)
			{
				return 1;
			}
			else
				return -1;
		}
		return 0;
	}

	public override void ChooseTarget(TargetingHandler targetingHandler, List<TargetingHandler.Target> potentialTargets,
		ref TargetingHandler.Target target)
	{
		handler = targetingHandler;
		// Reorders the handler's own CurrentTargets list in place, so other readers of that list
		// see the new order. An empty list leaves target as it was passed in.
		targetingHandler.CurrentTargets.Sort(CompareTargetByDistance);

		if (targetingHandler.CurrentTargets.Count > 0)
		{
			target = targetingHandler.CurrentTargets[0];
		}
	}
}

public class DistanceTargetChooser : TargetChooser
{
	public enum EBehaviour
	{
		CLOSEST,
		FAREST
	}

	public EBehaviour behaviour;

	public override void ChooseTarget(TargetingHandler targetingHandler, List<TargetingHandler.Target> potentialTargets, ref TargetingHandler.Target target)
	{
		// Seeds with the worst possible value so the first target always replaces it; under
		// CLOSEST, a target at 3 units beats float.MaxValue.
		float distance = behaviour == EBehaviour.CLOSEST ? float.MaxValue : float.MinValue;
		// Cleared first so that an empty potentialTargets list yields a reset target rather than
		// the caller's previous one.
		target.Reset();
		foreach (TargetingHandler.Target t in potentialTargets)
		{
			float currentDistance = Vector3.Distance(targetingHandler.GetCenter(), t.objectTarget.transform.position);
			// Strict comparisons mean that, on equal distances, the earlier target in the list is
			// kept.
			if ((behaviour == EBehaviour.CLOSEST && currentDistance < distance)
			    ||
			    (behaviour == EBehaviour.FAREST && currentDistance > distance))
			{
				distance = currentDistance;
				target = t;
			}
		}
	}
}
