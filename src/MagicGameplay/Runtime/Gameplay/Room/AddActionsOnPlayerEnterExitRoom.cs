using UnityEngine;
using System;

/// <summary>
/// permit to add actions when the player enters or exits the room
/// </summary>
public class AddActionsOnPlayerEnterExitRoom : MagicBehavior, IOnEnable, IOnDisable
{
	public GameAction[] toDoOnEnter;

	public GameAction[] toDoOnExit;

	public RoomChangeDetector roomC;

	#region behaviors

	public void OnDisableBehavior()
	{
		UnRegisterEvents(PlayerSpawner.GetFirstPlayer());
	}

	public void OnEnableBehavior()
	{
		RegisterEvents(PlayerSpawner.GetFirstPlayer());
	}

	void RegisterEvents(UserControllableSimple user)
	{
		// With a player already spawned, the room events are hooked at once.
		if(user != null)
        {
			EffectiveRegister(user);
			return;
		}
		// Otherwise waits for the first spawn; RegisterFromPlayerSpawn removes itself before
		// hooking, so it runs only once.
		PlayerSpawner.ToDoOnFirstPlayerSpawn += RegisterFromPlayerSpawn;
	}
	void UnRegisterEvents(UserControllableSimple user)
	{
		if (user != null)
		{
			EffectiveUnregister(user); ;
			return;
		}
		PlayerSpawner.ToDoOnFirstPlayerSpawn += UnregisterFromPlayerSpawn;
	}

	void RegisterFromPlayerSpawn(UserControllableSimple user)
	{
		PlayerSpawner.ToDoOnFirstPlayerSpawn -= RegisterFromPlayerSpawn;
		EffectiveRegister(user);
	}

	void EffectiveRegister(UserControllableSimple user)
	{
		// Enter actions run on OnRoomChanged and exit actions on BeforeRoomChanged, so exit
		// actions run before the change completes.
		user.roomChange.OnRoomChanged += DoOnEnterAction;
		user.roomChange.BeforeRoomChanged += DoOnExitAction;
	}

	void UnregisterFromPlayerSpawn(UserControllableSimple user)
	{
		PlayerSpawner.ToDoOnFirstPlayerSpawn -= UnregisterFromPlayerSpawn;
		EffectiveUnregister(user);
	}

	void EffectiveUnregister(UserControllableSimple user)
	{
		user.roomChange.OnRoomChanged -= DoOnEnterAction;
		user.roomChange.BeforeRoomChanged -= DoOnExitAction;
	}

	void DoOnExitAction(Magic.RoomEditor.RoomData obj)
    {
		// Only the room this object belongs to triggers the actions; other rooms are ignored.
		if(obj == roomC.myRoom)
        {
			for (int i = 0; i < toDoOnExit.Length; i++)
			{
				// Array slots that test false, such as empty ones, are skipped.
				if (toDoOnExit[i])
					toDoOnExit[i].Action(this);
			}
		}
	}

	void DoOnEnterAction(Magic.RoomEditor.RoomData obj)
	{
		if (obj == roomC.myRoom)
		{
			for (int i = 0; i < toDoOnEnter.Length; i++)
			{
				if (toDoOnEnter[i])
					toDoOnEnter[i].Action(this);
			}
		}
	}
	#endregion

	#region dependencies

	protected override void LinkAllDependencies()
	{
		// Fills roomC from the controller's children only when it is not already assigned.
		if (roomC == null)
			roomC = controller.GetComponentInChildren<RoomChangeDetector>();
	}


	#endregion
}
