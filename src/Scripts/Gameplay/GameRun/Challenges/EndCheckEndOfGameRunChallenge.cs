/*
 * Challenge whose score is computed only once, at run end: after the base RunEnd, EndCheck copies
 * the data asset's GetPoints result into totalValue, overwriting whatever was there.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    [System.Serializable]
    public abstract class EndCheckEndOfGameRunChallenge : EndOfGameRunChallenge
    {
        public EndCheckEndOfGameRunChallenge(EndOfGameRunChallengeData data) : base(data)
        {
        }

        /// <summary>
        /// Data cast to the end-check data type; the `as` cast gives null if the asset is some
        /// other kind.
        /// </summary>
        protected new EndCheckEndOfGameRunChallengeData Data => base.Data as EndCheckEndOfGameRunChallengeData;

        public override void RunEnd()
        {
            base.RunEnd();
            EndCheck();
        }

        public virtual void EndCheck()
        {
            // Only check at end of run
            totalValue = Data.GetPoints();
        }
    }
}
