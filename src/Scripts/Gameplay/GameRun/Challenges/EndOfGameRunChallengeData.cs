/*
 * Data asset defining one challenge: its localization terms, a serialized identifier and a factory
 * for the runtime instance.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    public abstract class EndOfGameRunChallengeData : GameData, IDatabaseSaved
    {
        /// <summary>
        /// Identifier returned by GetGuid; hidden from the inspector but still serialized with the
        /// asset.
        /// </summary>
        [HideInInspector, SerializeField]
        private string guid;

        [SerializeField, I2Term]
        public string challengeLocName;

        [SerializeField, I2Term]
        public string challengeLocDescription;

        /// <summary>
        /// InitEndOfRunChallengeList passes the asset itself as data.
        /// </summary>
        public abstract EndOfGameRunChallenge CreateInstance(EndOfGameRunChallengeData data);

        public string GetGuid()
        {
            return guid;
        }

        public void Awake()
        {
            GetGuid();
        }
    }
}
