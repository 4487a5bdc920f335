/*
 * Base for actions. The Transform overload drops its argument and calls the abstract Action with
 * null, and the two-behaviour overload passes only the receiver.
 */
using UnityEngine;

public abstract class GameAction : GameData
{
	virtual public void Action(Transform actionCaller){ Action((MonoBehaviour)null);}
	virtual public void Action(MonoBehaviour receiver, MonoBehaviour giver){ Action(receiver); }
	abstract public void Action(MonoBehaviour actionCaller);
}

[System.Serializable]
public class GameActionWithTimeOffset
{
	public float timeOffset;
	public GameAction assetReference;
}
