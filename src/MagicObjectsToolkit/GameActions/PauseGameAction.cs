/*
 * Pauses the game through PauseManager when doPause is set and resumes it otherwise; the caller is
 * ignored.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/GameActions/Utility/PauseGame", fileName = "Action_Pause")]
public class PauseGameAction : GameAction
{
	public bool doPause = true;

	public override void Action(MonoBehaviour actionCaller)
	{
		if(doPause)
		{
			PauseManager.PauseGame();
		}
		else
		{
			PauseManager.ResumeGame();
		}
	}
}
