using System.Collections.Generic;
using Magic.Gameplay.GameRun.Challenges;

namespace Magic.Gameplay.GameRunEvents
{
    // The game's run manager: its end of run challenges go into the current save slot, and the player data lives from its first scene on
    public class MagicGameRunManager : GameRunManager
    {
        public override void Awake()
        {
            base.Awake();
            if (PlayerData.instance == null)
            {
                PlayerData.instance = new MagicPlayerData();
            }
        }

        private static BasicGameplaySlotData SlotData => (SaveManager.GetAllSavedData() as MultiSlotSavedData).GetCurrentSlotData<BasicGameplaySlotData>();

        protected override List<EndOfGameRunChallenge> GetSavedChallenges()
        {
            return SlotData.endOfRunChallenges;
        }

        public override void FillDataToSave()
        {
            base.FillDataToSave();
            SlotData.endOfRunChallenges = new List<EndOfGameRunChallenge>(endOfRunChallenges);
        }
    }
}
