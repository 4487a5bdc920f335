/*
 * Passes a call on to every GameAction in actions, in array order. Each of the three Action
 * overloads forwards its arguments unchanged, so nested groups also work.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
/// <summary>
/// Permet d'appeler plusieurs GameActions d'un coup depuis la même GameAction
/// </summary>
public class GameActionGroup : GameAction
{
    public GameAction[] actions;

    public override void Action(MonoBehaviour actionCaller)
    {
        for(int i = 0; i < actions.Length; i++)
        {
            actions[i].Action(actionCaller);
        }
    }

    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        for(int i = 0; i < actions.Length; i++)
        {
            // The receiver and giver pair is passed as is, so each child applies its own target
            // choice.
            actions[i].Action(receiver, giver);
        }
    }

    public override void Action(Transform actionCaller)
    {
        for(int i = 0; i < actions.Length; i++)
        {
            actions[i].Action(actionCaller);
        }
    }
}
