/*
 * Grants temporary health from tempHealthData to the first player's ClassicHealthManager or to the
 * caller's own. When neither can be found, it logs an error naming this asset and the caller.
 */
using Magic.Helpers;
using UnityEngine;

public class AddTemporaryHealthGameAction : GameAction
{
	public ETarget target;
	public enum ETarget
	{
		PLAYER,
		SELF
	}

	public TemporaryHealthData tempHealthData;

	override public void Action(MonoBehaviour actionCaller)
	{
		ClassicHealthManager healthManager = GetHealthManager(actionCaller);
		if (healthManager != null)
		{
			healthManager.AddTemporaryHealth(tempHealthData);
			return;
		}
		MagicDebug.DebugLogError("Can't retrieve healthManager for " + name + ". Executed by " + actionCaller.name, this);
	}

	ClassicHealthManager GetHealthManager(MonoBehaviour actionCaller)
	{
		ClassicHealthManager healthManager = null;
		switch (target)
		{
			case ETarget.PLAYER:
				// With no player, healthManager stays null and Action takes the error path.
				PlayerSpawner.GetFirstPlayer()?.controller.TryGetSpecificBehavior(out healthManager);
				break;
			case ETarget.SELF:
				// SELF accepts either the controller itself or a MagicBehavior attached to one;
				// any other caller type ends in the error log.
				var mC = actionCaller as MagicCustomController;
				if (mC != null)
				{
					mC.TryGetSpecificBehavior(out healthManager);
				}
				else
				{
					var mB = actionCaller as MagicBehavior;
					if (mB != null)
					{
						mB.controller.TryGetSpecificBehavior(out healthManager);
					}
				}
				break;
		}

		return healthManager;
	}
}
