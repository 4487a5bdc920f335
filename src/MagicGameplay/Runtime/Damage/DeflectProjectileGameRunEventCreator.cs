/*
 * Builds a DeflectProjectileGameRunEvent from the event value, ignoring the caller and giver
 * arguments.
 */
using Magic.Gameplay.GameRunEvents;
using UnityEngine;

public class DeflectProjectileGameRunEventCreator : GameRunEventCreator
{
    public override GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour actionCaller, MonoBehaviour giver)
    {
        return new DeflectProjectileGameRunEvent(eventValue);
    }
}
