/*
 * Tracks whether this object's renderer is seen by any camera, using Unity's visibility callbacks.
 */
using UnityEngine;

public class VisibleChecker : MagicBehavior
{
	
	protected override void LinkAllDependencies()
	{
    }

	private void OnBecameVisible()
	{
		IsVisible = true;
	}

	private void OnBecameInvisible()
	{
		IsVisible = false;
	}
	
    public bool IsVisible { get; set; }
}
