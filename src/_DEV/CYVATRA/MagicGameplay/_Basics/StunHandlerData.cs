/*
 * Holds the settings a StunHandler reads: action lists for stun start and stop, updatable actions
 * run during the stun, a flag to clear when neither stunned nor dead, shield and regeneration
 * amounts, stun duration and animator names.
 */
using UnityEngine;

/// <summary>
/// Data general de StunHadler
/// </summary>
public class StunHandlerData : GameData
{
	#region Fields
	/// <summary>
	/// Actions jouées au début du stun
	/// </summary>
	public GameAction[] allActionsAtStart = default;
	
	/// <summary>
	/// Run by EndStunAction when the stun state exits; null entries are skipped.
	/// </summary>
	public GameAction[] allActionsOnStop = default;

	public UpdatableGameActionGroup updatableActions = default;

	public Flag toRemoveIfNotStunAndNotDead = null; 
	
	[HandlePreviousName("StunShieldAmount")]
	public HandleFloat StunShieldHandle = new HandleFloat(20, "StunShieldAmount", typeof(StunHandlerData));
	public float timeBeforeNaturalRegen = 5;
	public float naturalRegenAmount = 0.1f;
	public float breakedRegenAmount = 0.5f;
	public float stunTimeWhenBreak = 2;
	public float bonusShieldAmountPerStunState = 10;
	/// <summary>
	/// Hashed once in StunHandler's Awake; AnimParam is the bool held during the stun, and AnimName
	/// is the state played on entry.
	/// </summary>
	public string AnimParam = "IsStun";
	public string AnimName = "Stun";
	
	/// <summary>
	/// Seconds before StunTime ends at which the stun bool is cleared.
	/// </summary>
	public float stunExitAnimDuration = 0.1f;
	#endregion
}
