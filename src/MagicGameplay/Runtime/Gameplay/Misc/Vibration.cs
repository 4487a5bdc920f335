/*
 * Drives controller rumble for Rewired players. Each start call sets the motors at once and
 * records a time left per player. Update counts these times down with unscaled time, so the count
 * runs through slow motion and pause. When a time runs out it stops the player's joysticks. A
 * repeated call renews the time, so rumble only lasts while callers keep asking for it.
 * Left-trigger motor rumble on gamepads with the Xbox One extension is tracked in a second list
 * the same way. Other helpers stop rumble for one player or for all players.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Rewired.Platforms.XboxOne;

public class Vibration : SingletonMagic<Vibration>
{
    public class PlayerAndTime
    {
        public Player player;
        public float time;
    }

	/// <summary>
	/// One entry per player; a time of -100 marks an entry as already stopped, and Update skips it.
	/// </summary>
	static List<PlayerAndTime> timeRemainingPerPlayer = new List<PlayerAndTime>();
	static List<PlayerAndTime> timeRemainingPerPlayerLeftTrigger = new List<PlayerAndTime>();

    public float switchAmplitudeRatio = 1.5f;

    float lastTimeCheckInfinite = 0;
    const float INFINITE_CHECK_EVERY = 5;

	/// <summary>
	/// Values are not in order of strength; the switch in StartVibration matches by name, and None,
	/// which has no case, does nothing.
	/// </summary>
	public enum VibrationType
    {
		None,
		VerySmall = 5,
		Small = 1,
		Medium = 2,
		Strong = 3,
		Extreme = 4
    }

	void Start()
	{
		// Rebuilds the static lists, dropping entries left from an earlier instance.
		timeRemainingPerPlayer = new List<PlayerAndTime>();
		timeRemainingPerPlayerLeftTrigger = new List<PlayerAndTime>();
	}

	public static void StartVibration(VibrationType type, Player target, bool checkRealPlayer = false)
	{
		if (target == null)
			return;
		if (checkRealPlayer && !IsRealPlayer(target))
			return;
		// Presets only play when the last input came from a joystick.
		if (Magic.UI.InputVisual.GetLastActiveControllerType(target) != ControllerType.Joystick)
			return;
		switch (type)
		{
			// Each preset passes an amplitude and a duration in seconds; for example, Medium
			// rumbles at 0.25 for 0.5 s unless it is renewed.
			case VibrationType.VerySmall: StartVibration(0.04f, 0.08f, target); break;
			case VibrationType.Small: StartVibration(0.1f, 0.25f, target); break;
			case VibrationType.Medium: StartVibration(0.25f, 0.5f, target); break;
			case VibrationType.Strong: StartVibration(0.5f, 0.5f, target); break;
			case VibrationType.Extreme: StartVibration(1.0f, 1.0f, target); break;
		}
	}

	/// <summary>
	/// True only when an active hardware controller has spawned a player that reads this input, the
	/// last input came from a joystick, the player is not AI, and the game is offline or the player
	/// is local.
	/// </summary>
	public static bool IsRealPlayer(Player target)
    {
		List<PlayerHardwareHandler.HardwareControllerAndInfo> activeControllers = PlayerHardwareHandler.ActiveHardwareController;
		for (int i = 0; i < activeControllers.Count; i++)
        {
			if(activeControllers[i].spawnedPlayer != null && activeControllers[i].spawnedPlayer.PlayerInput == target 
				&& Magic.UI.InputVisual.GetLastActiveControllerType(target) == ControllerType.Joystick 
				&& !activeControllers[i].spawnedPlayer.IsControlledByAI())
            {
				if(!GameState.isOnline || activeControllers[i].spawnedPlayer.IsLocalPlayer())
					return true;
            }
        }
		return false;
    }

	///vibration is dynamical : it stop at every frame and the player need to spam it for it to stay
	///every script calling a vibration need to spam it, so it cannot be inifnite
	///value = amplitude (0-1)
	///duration = in seconds
	///target = player affected
	public static void StartVibration(float value, float duration, Player target, bool checkRealPlayer = false)
	{
		if(!GameOption.GetVibration())
			return;

		if (target == null)
			return;

		if (checkRealPlayer && !IsRealPlayer(target))
			return;

		// The motors are set before the timer is recorded; an existing entry has its time
		// replaced, not added to.
		NormalEffectiveVibration(value, target);

		bool foundAndUpdated = false;
		for(int i = 0; i < timeRemainingPerPlayer.Count; i++)
        {
			if(timeRemainingPerPlayer[i].player == target)
			{
				foundAndUpdated = true;
				timeRemainingPerPlayer[i].time = duration;
				break;
			}
		}
		if(!foundAndUpdated)
			timeRemainingPerPlayer.Add(new PlayerAndTime { player = target, time = duration });
	}

    private static void SwitchEffectiveVibration(float value, Player target)
    {
    }

    /// <summary>
    /// Both online and offline, only the last active joystick is used, and only if it supports
    /// vibration; both motors get the same value.
    /// </summary>
    private static void NormalEffectiveVibration(float value, Player target)
    {
		if(GameState.isOnline)
		{
			Controller lastactiveControler = target.controllers.GetLastActiveController();
			if(lastactiveControler != null && lastactiveControler is Joystick)
            {
				Joystick lastJoystick = lastactiveControler as Joystick;
				if(lastJoystick.supportsVibration)
                {
					lastJoystick.SetVibration(value, value);
					return;
                }
            }
		}
		else
		{
			Controller lastactiveControler = target.controllers.GetLastActiveController();
			if (lastactiveControler != null && lastactiveControler is Joystick)
			{
				Joystick lastJoystick = lastactiveControler as Joystick;
				if (lastJoystick.supportsVibration)
				{
					lastJoystick.SetVibration(value, value);
                }
			}
		}
    }

	public static void StopVibration(Player target)
	{
		for (int i = 0; i < target.controllers.Joysticks.Count; i++)
		{
			if (target.controllers.Joysticks[i].supportsVibration)
            {
				target.controllers.Joysticks[i].StopVibration();
			}
        }
	}

	public static void StopLeftTriggerVibration(Player target)
    {
        foreach (var item in target.controllers.Joysticks)
        {
            XboxOneGamepadExtension ext = item.GetExtension<XboxOneGamepadExtension>();
            if (ext != null)
            {
                ext.SetVibration(XboxOneGamepadMotorType.LeftTriggerMotor, 0);
            }
        }
    }

	private void Update()
	{
		if (Application.isPlaying)
		{
			if (timeRemainingPerPlayer != null)
			{
				for (int i = 0; i < timeRemainingPerPlayer.Count; i++)
				{
					// Entries already stopped are skipped so StopVibration is not called on every
					// frame.
					if (timeRemainingPerPlayer[i].time <= -100)
						continue;
					if (timeRemainingPerPlayer[i].time <= 0)
					{
						// Sets the marker before stopping, so the stop runs once per expiry.
						timeRemainingPerPlayer[i].time = -100;
						StopVibration(timeRemainingPerPlayer[i].player);
					}
					else
					{
						timeRemainingPerPlayer[i].time -= Time.unscaledDeltaTime;
					}
				}
			}

			if (timeRemainingPerPlayerLeftTrigger != null)
			{
				for (int i = 0; i < timeRemainingPerPlayerLeftTrigger.Count; i++)
				{
					if (timeRemainingPerPlayerLeftTrigger[i].time <= -100)
						continue;
					if (timeRemainingPerPlayerLeftTrigger[i].time <= 0)
					{
						timeRemainingPerPlayerLeftTrigger[i].time = -100;
						StopVibration(timeRemainingPerPlayerLeftTrigger[i].player);
					}
					else
					{
						timeRemainingPerPlayerLeftTrigger[i].time -= Time.unscaledDeltaTime;
					}
				}
			}
		}
	}

	/// <summary>
	/// Accumulates unscaled time and stops every player's rumble once more than
	/// INFINITE_CHECK_EVERY seconds have built up, then starts counting again.
	/// </summary>
	void InfiniteVibrationCheck()
    {
        lastTimeCheckInfinite += Time.unscaledDeltaTime;
		if (lastTimeCheckInfinite > INFINITE_CHECK_EVERY)
        {
            lastTimeCheckInfinite = 0;
            StopAllVibration();
        }
    }

	/// <summary>
	/// For each Rewired player without a tracked entry whose time is between 0 and 10 exclusive,
	/// stops every vibrating joystick; the current value is read from motor 0.
	/// </summary>
	public static void StopAllVibrationOnLeakedOnes()
    {
		for (int i = 0; i < ReInput.players.Players.Count; i++)
		{
			Player p = ReInput.players.Players[i];

			bool isConsideredInfinite = false;
			for (int j = 0; j < timeRemainingPerPlayer.Count; j++)
            {
				if(timeRemainingPerPlayer[j].player == p && timeRemainingPerPlayer[j].time < 10 && timeRemainingPerPlayer[j].time > 0)
                {
					isConsideredInfinite = true;
					break;
                }
            }

			if(!isConsideredInfinite)
            {
				for (int j = 0; j < p.controllers.Joysticks.Count; j++)
				{
					if (!p.controllers.Joysticks[j].supportsVibration || p.controllers.Joysticks[j].GetVibration(0) <= 0)
						continue;
					p.controllers.Joysticks[j].StopVibration();
				}
			}
        }
    }

	public static void StopAllVibration()
    {
		for (int i = 0; i < ReInput.players.Players.Count; i++)
        {
			Player target = ReInput.players.Players[i];
			StopVibration(target);
        }
    }

	/// <summary>
	/// Sets the left trigger motor on each joystick that exposes the Xbox One extension; joysticks
	/// without it are skipped and leave no timer entry.
	/// </summary>
	public static void StartLeftTriggerVibration(float value, float duration, Player target)
	{
		if (!GameOption.GetVibration())
			return;
		if (target == null)
			return;
		foreach (var item in target.controllers.Joysticks)
		{
			XboxOneGamepadExtension ext = item.GetExtension<XboxOneGamepadExtension>();
			if (ext != null)
			{
				ext.SetVibration(XboxOneGamepadMotorType.LeftTriggerMotor, value);
				bool updated = false;
				for(int i = 0; i < timeRemainingPerPlayerLeftTrigger.Count; i++)
                {
					if(timeRemainingPerPlayerLeftTrigger[i].player == target)
                    {
						updated = true;
						timeRemainingPerPlayerLeftTrigger[i].time = duration;
						break;
                    }
                }
				if (!updated)
					timeRemainingPerPlayerLeftTrigger.Add(new PlayerAndTime { player = target, time = duration });
			}
		}
	}
}
