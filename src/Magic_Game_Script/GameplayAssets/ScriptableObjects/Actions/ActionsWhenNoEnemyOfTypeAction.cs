using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActionsWhenNoEnemyOfTypeAction : GameAction
{
	[RegisterControllerCategory]
    public string controllerType = "None";
    [ControllerTagsList]
    public List<string> controllerTags = new List<string>();
    [ControllerTagsList]
    public List<string> excludeControllerTags = new List<string>();

    /// <summary>
    /// Passed to the handler's query on each poll and reused across polls; only the returned count
    /// is read here.
    /// </summary>
    List<MagicCustomController> buffer = new List<MagicCustomController>();

	public GameAction[] toDo;

	public bool onlyCheckInPlayerRoom;

	public override void Action(MonoBehaviour actionCaller)
	{
		if(toDo != null)
			((MonoBehaviour)SingletonMagic<CoroutineHandler>.singleton).StartCoroutine(WaitForNoEnemy(actionCaller));
	}

	IEnumerator WaitForNoEnemy(MonoBehaviour actionCaller)
	{
		// The first check happens one frame after Action is called.
		yield return null;
		if(onlyCheckInPlayerRoom)
		{
			UserControllableSimple player = PlayerSpawner.GetFirstPlayer();
			// Waiting also stops as soon as there is no player or the player has no room, so the
			// actions then run at once.
			while(player && player.roomChange.myRoom && SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeInRoomWithTag(controllerType, controllerTags, excludeControllerTags, buffer, player.roomChange.myRoom) > 0)
			{
				yield return null;
			}
		}
		else
		{
			while(SingletonMagic<RegisterControllerHandler>.singleton.GetAllControllerByTypeWithTag(controllerType, controllerTags, excludeControllerTags, buffer) > 0)
			{
				yield return null;
			}
		}

		for (int i = 0; i < toDo.Length; i++)
		{
			if(toDo[i])
				toDo[i].Action(actionCaller);
		}
	}
}
