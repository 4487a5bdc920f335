/*
 * Defines an on-hit base type for received-damage actions, and a plain data list of game actions.
 */
using UnityEngine;

public abstract class OnReceiveDamageAction : OnHitAction
{ }

public class OnReceiveDamageActionGroup : GameData
{
	public GameAction[] AllActions;
}
