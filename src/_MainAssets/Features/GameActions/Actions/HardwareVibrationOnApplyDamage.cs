/*
 * Starts a gamepad vibration of the configured type when damage is applied, on a player's input.
 * The hit overloads vibrate the attacker's input, falling back to the receiver's. The generic
 * overload vibrates the caller's controller, or the first spawned player when that controller is
 * not of type "Player".
 */
using Rewired;
using UnityEngine;

public class HardwareVibrationOnApplyDamage : OnApplyDamageAction
{
	public Vibration.VibrationType type;

	public override void Action(MonoBehaviour actionCaller)
	{
		UserControllable userCtrlable = null;
		MagicCustomController customController = null;
		MagicBehavior monoBehavior = actionCaller as MagicBehavior; //monoBehavior is natively linked to his parent controller

		if (monoBehavior != null)
		{
			monoBehavior.controller.TryGetSpecificBehavior(out userCtrlable);
			customController = monoBehavior.controller;
		}

		//Vibration on last player to hit the target, for example the user controlling his child
		if (customController != null && customController.controllerType != "Player")
		{
			userCtrlable = PlayerSpawner.GetFirstPlayer();
		}

		// The generic path checks only that a controllable was found, not its PlayerInput.
		if (userCtrlable != null)
		{
			Vibration.StartVibration(type, userCtrlable.PlayerInput, false);
		}
	}

	public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision)
	{
		UserControllable controllable = null;
		// The attacker's controller is tried first; the receiver's is tried only if the attacker
		// has no controllable with an input.
		if (atkCpt && atkCpt.controller.TryGetSpecificBehavior(out controllable) && controllable.PlayerInput != null)
			Vibration.StartVibration(type, controllable.PlayerInput, false);
		else if (receiver && receiver.controller.TryGetSpecificBehavior(out controllable) && controllable.PlayerInput != null)
			Vibration.StartVibration(type, controllable.PlayerInput, false);
	}

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        Action(receiver , atkCpt , originalAttacker , collision2D);
    }

    public override void Action(Vector2 direction)
	{

	}
}
