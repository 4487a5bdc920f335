/*
 * Serializable GameData base that turns an event value and the calling behaviours into a concrete
 * GameRunEvent.
 */
using System;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    [Serializable]
    public abstract class GameRunEventCreator : GameData
    {
        public abstract GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour actionCaller, MonoBehaviour giver);
    }
}
