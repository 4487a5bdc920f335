/*
 * Holds the configuration for an event-counting challenge: which events to listen for, how many
 * must arrive to succeed, and how to turn the count into points. It creates the runtime challenge
 * that reads these fields.
 */
using System.Collections.Generic;
using Magic.Gameplay.GameRunEvents;
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    public class EventBasedEndOfGameRunChallengeData : EndOfGameRunChallengeData
    {
        public enum EPointsBehavior
        {
            FLAT,
            MULT_NB_RECEIVED,
            CURVE_NB_RECEIVED
        }

        public EPointsBehavior pointsBehavior;
        /// <summary>
        /// Used only by the FLAT behavior.
        /// </summary>
        public int flatPointsValue = 15;
        /// <summary>
        /// Used only by MULT_NB_RECEIVED, where it is multiplied by the event count.
        /// </summary>
        public float multPointsFactor = 2f;
        /// <summary>
        /// The default gives 5 points for any count between 0 and 10.
        /// </summary>
        public AnimationCurve pointsCurve = AnimationCurve.Constant(0, 10, 5f);
        
        public List<GameRunEventToListen> listenedEvents = new List<GameRunEventToListen>();
        /// <summary>
        /// The minimum combined count of required events (shouldReceiveEvent true) needed to pass.
        /// </summary>
        public int neededEvtCountToSuccess = 1;
        
        public override EndOfGameRunChallenge CreateInstance(EndOfGameRunChallengeData data)
        {
            return new EventBasedEndOfGameRunChallenge(data);
        }
    }
}
