/*
 * Returns the caller's object to the pool, either at once or after delay seconds when delay is
 * positive; a null caller releases nothing.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/GameActions/Pooling/ReleaseSelfAction", fileName = "ReleaseSelfAction")]
public class ReleaseSelfAction : GameAction
{
	public float delay = -1f;
	public override void Action(MonoBehaviour actionCaller)
	{
		if (actionCaller == null)
		{
			return;
		}

		if (delay > 0f)
		{
			MagicUtility.RunAfter(() =>
			{
				EffectiveRelease(actionCaller);
			}, delay);
			
		}
		else
		{
			EffectiveRelease(actionCaller);
		}
	}

	/// <summary>
	/// Chooses what to release: for a behaviour, its controller's pooled object; for a controller,
	/// its own pooled object; otherwise the caller's root GameObject.
	/// </summary>
	private static void EffectiveRelease(MonoBehaviour actionCaller)
	{
		if (actionCaller is MagicBehavior magicCaller)
		{
			PoolManager.Release(magicCaller.controller.pooled);
		}
		else if (actionCaller is MagicCustomController magicController)
		{
			PoolManager.Release(magicController.pooled);
		}
		else
		{
			PoolManager.Release(actionCaller.transform.root.gameObject);
		}
	}
}
