/*
 * Applies a flag list either through the GlobalFlagsHandler, scoped by globalFlagType and
 * controllerType, or directly to the caller's controller. Either way it can undo the change after
 * timeBeforeRemove seconds. In global mode each flag is first cloned into a fresh Flag instance.
 * The same cloned list is handed to the delayed removal, so both calls refer to identical
 * instances. RemoveFlags reverses immediately, but in global mode it passes the original assets
 * rather than clones.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class AddGlobalFlagAction : GameAction
{
	public bool global = true;

	[RegisterControllerCategory]
	public string controllerType = "Enemy";

	public GlobalFlagsHandler.GlobalFlagType globalFlagType;

	[Tooltip("List of flag to add when action is launch")]
	public List<Flag> flagsToAdd = new List<Flag>();

	public bool remove = false;

	public bool removeAfterSomeTime = false;

	public float timeBeforeRemove = 1f;

	/// <summary>
	/// True only in global mode with the ControllerType scope; ShowAll below is true for the All
	/// scope regardless of global.
	/// </summary>
	bool ShowControllerType()
	{
		return global && globalFlagType == GlobalFlagsHandler.GlobalFlagType.ControllerType;
	}

	bool ShowAll()
	{
		return globalFlagType == GlobalFlagsHandler.GlobalFlagType.All;
	}

	override public void Action(MonoBehaviour actionCaller)
	{
		if (global)
		{
			// New copies are made on every call, so two overlapping calls never share flag
			// instances with each other or with the asset.
			List<Flag> flagsToAddCopy = new List<Flag>();
			for (int i = 0; i < flagsToAdd.Count; i++)
			{
				Flag flag = ScriptableObject.CreateInstance<Flag>();
				flag.name = flagsToAdd[i].name;
				flag.Copy(flagsToAdd[i]);
				flagsToAddCopy.Add(flag);
			}

			SingletonMagic<GlobalFlagsHandler>.singleton.ActionFromTrigger(flagsToAddCopy, remove, globalFlagType, controllerType);
			if (removeAfterSomeTime)
				MagicUtility.RunAfter(()=> { SingletonMagic<GlobalFlagsHandler>.singleton.ActionFromTrigger(flagsToAddCopy, true, globalFlagType, controllerType); }, timeBeforeRemove);
		}
		else if (actionCaller != null && actionCaller is MagicBehavior)
		{
			// In local mode the flag assets themselves are used, and the delayed step reverses
			// whatever was done: removed flags are added back, added flags are removed again.
			if (remove)
			{
				(actionCaller as MagicBehavior).controller.RemoveFlags(flagsToAdd);

				if (removeAfterSomeTime)
					MagicUtility.RunAfter(() => { (actionCaller as MagicBehavior).controller.AddFlags(flagsToAdd); }, timeBeforeRemove);
			}
			else
			{
				(actionCaller as MagicBehavior).controller.AddFlags(flagsToAdd);

				if (removeAfterSomeTime)
					MagicUtility.RunAfter(() => { (actionCaller as MagicBehavior).controller.RemoveFlags(flagsToAdd); }, timeBeforeRemove);
			}

		}
	}

	public void RemoveFlags(MonoBehaviour actionCaller)
	{
		if (global)
		{
			SingletonMagic<GlobalFlagsHandler>.singleton.ActionFromTrigger(flagsToAdd, true, globalFlagType, controllerType);
		}
		else if (actionCaller != null && actionCaller is MagicBehavior)
		{
			(actionCaller as MagicBehavior).controller.RemoveFlags(flagsToAdd);
		}
	}
}
