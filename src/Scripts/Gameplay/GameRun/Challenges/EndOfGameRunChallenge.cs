/*
 * Base for a per-run challenge instance that pairs a shared data asset with a serialized score.
 * The manager calls RunStart when a run begins and RunEnd when it stops, and subclasses build up
 * totalValue in between. The data reference isn't serialized, so saving stores the asset's savable
 * ID and loading resolves the asset back from that ID through the save database.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    [System.Serializable]
    public abstract class EndOfGameRunChallenge : ISaveCallbackReceiver
    {
        /// <summary>
        /// Restoring saved challenges adds copies rather than the saved objects, so any progress a
        /// subclass keeps must be carried over by its Copy.
        /// </summary>
        public abstract EndOfGameRunChallenge Copy();

        [field: SerializeField]
        protected int totalValue = 0;

        [System.NonSerialized]
        private EndOfGameRunChallengeData data;
        public EndOfGameRunChallengeData Data => data;
        public int TotalValue => totalValue;
        
        public EndOfGameRunChallenge(EndOfGameRunChallengeData data)
        {
            this.data = data;
        }

        public virtual void RunStart()
        {
        }

        public virtual void RunEnd()
        {
        }

        /// <summary>
        /// Returns a visible placeholder when no localization term is set, so missing terms show up
        /// in the UI.
        /// </summary>
        public virtual string GetChallengeTitleTranslated()
        {
            if (this.Data.challengeLocName != "")
            {
                return I2.Loc.LocalizationManager.GetTermTranslation(this.Data.challengeLocName);
            }
            else
            {
                return "<Challenge Title Term Not Specified>";
            }
        }

        public virtual string GetChallengeDescriptionTranslated()
        {
            if (this.Data.challengeLocDescription != "")
            {
                return I2.Loc.LocalizationManager.GetTermTranslation(this.Data.challengeLocDescription);
            }
            else
            {
                return "<Challenge Desc Term Not Specified>";
            }
        }


        [SerializeField]
        string save_data;

        /// <summary>
        /// Converts the data reference to a savable ID just before saving; OnAfterLoad reverses it,
        /// so a loaded challenge has no Data until that runs.
        /// </summary>
        public virtual void OnBeforeSave()
        {
            save_data = SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetSavableIDFromScriptable(typeof(EndOfGameRunChallengeData), data);
        }

        public virtual void OnAfterLoad()
        {
            data = (EndOfGameRunChallengeData)SingletonSerializedScriptableObject<ScriptableSaveDatabase>.Instance.GetScriptableReferenceFromSavableID(typeof(EndOfGameRunChallengeData), save_data);
        }
    }
}
