/*
 * Configures a grouped challenge: the child challenge data, how their scores combine, and whether
 * the winning child's text is shown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    public class GroupedEndOfGameRunChallengeData : EndOfGameRunChallengeData
    {
        public enum EBehavior
        {
            /// <summary>
            /// Keeps only the best child's total and records that child.
            /// </summary>
            HIGHER_VALUE,
            ADD,
        }

        public EBehavior behavior;
        /// <summary>
        /// Only takes effect together with HIGHER_VALUE, because only that behavior records a
        /// winning child.
        /// </summary>
        public bool useChildChallengeDesc;
        public List<EndOfGameRunChallengeData> challenges = new List<EndOfGameRunChallengeData>();

        public override EndOfGameRunChallenge CreateInstance(EndOfGameRunChallengeData data)
        {
            // Builds from this asset itself; the data argument is not used.
            return new GroupedEndOfGameRunChallenge(this);
        }
    }
}
