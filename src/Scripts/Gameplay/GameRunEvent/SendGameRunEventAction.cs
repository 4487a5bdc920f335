/*
 * Game action that builds an event from the configured creator and value and sends it through the
 * run manager.
 */
using System;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    [Serializable]
    public class SendGameRunEventAction : GameAction
    {
        [field: SerializeField]
        public int eventValue;

        public GameRunEventCreator eventCreator;

        /// <summary>
        /// With no giver available, null is passed on as the giver.
        /// </summary>
        public override void Action(MonoBehaviour actionCaller)
        {
            Action(actionCaller, null);
        }

        public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
        {
            if (eventCreator == null)
            {
                Debug.LogError($"No event creator choosed for action {this.GetType()} in {receiver.name} !");
                return;
            }

            // SendGameRunEvent ignores a null event returned by the creator.
            var toSend = eventCreator.CreateGameRunEvent(eventValue, receiver, giver);
            GameRunManager.singleton.SendGameRunEvent(toSend);
        }
    }
}
