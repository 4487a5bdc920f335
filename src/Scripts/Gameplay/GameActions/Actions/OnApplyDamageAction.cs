/*
 * Defines the base type for actions run when damage is applied, and a data group that runs a list
 * of game actions against one hit. On-hit actions receive the full hit context; any other game
 * action receives only the receiver.
 */
using System.Collections.Generic;
using _MainAssets.Scripts.Attributes;
using UnityEngine;
using UnityEngine.Events;

public abstract class OnApplyDamageAction : OnHitAction
{ }

public class OnApplyDamageActionGroup : GameData
{
    public GameAction[] allActions;
    public bool onlyApplyToControllerType;
    [ControllerTypes]
    public List<string> controllerTypeToApply = new List<string>();

    public virtual void OnTouch(DamageReceiver receiver, FightComponent casterFightComp, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        // The controller-type filter applies only when a receiver exists; with a null receiver,
        // every action runs.
        if (onlyApplyToControllerType && receiver && !controllerTypeToApply.Contains(receiver.controller.controllerType))
            return;
        for (int i = 0; i < allActions.Length; i++)
        {
            // Empty slots in the array are skipped.
            if (allActions[i])
            {
				OnHitAction ohit = allActions[i] as OnHitAction;
				if (ohit != null)
					ohit.Action(receiver, casterFightComp, originalAttacker, collision2D);
				else
					allActions[i].Action(receiver);
			}
        }
    }
}
