/*
 * When the caller is a MagicBehavior whose controller has a TargetingHandler, the handler collects
 * targets, using data when it is set.
 */
using UnityEngine;

public class ChooseTargetGameAction : GameAction
{
	public TargetingHandlerData data;
	public override void Action(MonoBehaviour actionCaller)
	{
		if (actionCaller is MagicBehavior mb)
		{
			if (mb.controller.TryGetSpecificBehavior(out TargetingHandler handler))
			{
				if (data != null) handler.CollectTargets(data);
				else handler.CollectTargets();
			}
		}
	}
}
