/*
 * Combines several child challenges into one score. The children are built from the configured
 * child data and receive run start, run end, save and load calls from this class. At run end, the
 * group's total is either the sum of the children's totals or the highest single total. In the
 * highest-total case, the winning child can supply the displayed title and description.
 */
using System.Collections.Generic;

namespace Magic.Gameplay.GameRun.Challenges
{
    [System.Serializable]
    public class GroupedEndOfGameRunChallenge : EndOfGameRunChallenge
    {
        /// <summary>
        /// Not serialized, so after a load it is null until the next RunEnd picks a child. Until
        /// then the title and description fall back to the group's own.
        /// </summary>
        [System.NonSerialized] private EndOfGameRunChallenge maxChallenge;
        public List<EndOfGameRunChallenge> challenges = new List<EndOfGameRunChallenge>();
        
        public GroupedEndOfGameRunChallengeData Data => base.Data as GroupedEndOfGameRunChallengeData;
        
        public GroupedEndOfGameRunChallenge(EndOfGameRunChallengeData data) : base(data)
        {
            foreach (var child in Data.challenges)
            {
                // Each child data builds its own runtime type, so children can be of mixed kinds,
                // including nested groups.
                challenges.Add(child.CreateInstance(child));
            }
        }

        public override EndOfGameRunChallenge Copy()
        {
            var newChallenge = new GroupedEndOfGameRunChallenge(Data);
            // The constructor already built fresh children from the data. They are discarded and
            // replaced by copies of the current children so that their progress carries over.
            newChallenge.challenges.Clear();
            foreach (var c in challenges)
            {
                newChallenge.challenges.Add(c.Copy());
            }
            
            return newChallenge;
        }

        public override void RunStart()
        {
            base.RunStart();
            
            foreach (var challenge in challenges)
            {
                challenge.RunStart();
            }
        }

        public override void RunEnd()
        {
            base.RunEnd();
            
            // Reset before combining so the result reflects only this run's child totals.
            totalValue = 0;
            foreach (var challenge in challenges)
            {
                // Each child's points are set in its own RunEnd, so this must run before its
                // TotalValue is read.
                challenge.RunEnd();

                switch (Data.behavior)
                {
                    case GroupedEndOfGameRunChallengeData.EBehavior.HIGHER_VALUE:
                        // The comparison is strict, so ties keep the earlier child. Example:
                        // totals 3, 7, 7 give 7, with the second child as maxChallenge. A child
                        // whose total is 0 or less is never chosen.
                        if (challenge.TotalValue > totalValue)
                        {
                            totalValue = challenge.TotalValue;
                            maxChallenge = challenge;
                        }
                        break;
                    case GroupedEndOfGameRunChallengeData.EBehavior.ADD:
                        // Example: totals 3, 0, 7 give 10. This branch never sets maxChallenge.
                        totalValue += challenge.TotalValue;
                        break;
                }
            }
        }

        public override string GetChallengeTitleTranslated()
        {
            // Delegates only when the flag is set and a winning child was recorded.
            if (Data.useChildChallengeDesc && maxChallenge != null)
            {
                return maxChallenge.GetChallengeTitleTranslated();
            }
            
            return base.GetChallengeTitleTranslated();
        }

        public override string GetChallengeDescriptionTranslated()
        {
            if (Data.useChildChallengeDesc && maxChallenge != null)
            {
                return maxChallenge.GetChallengeDescriptionTranslated();
            }
            
            return base.GetChallengeDescriptionTranslated();
        }

        public override void OnBeforeSave()
        {
            base.OnBeforeSave();
            foreach (var c in challenges)
            {
                c.OnBeforeSave();
            }
        }

        public override void OnAfterLoad()
        {
            base.OnAfterLoad();
            foreach (var c in challenges)
            {
                c.OnAfterLoad();
            }
        }
    }
}
