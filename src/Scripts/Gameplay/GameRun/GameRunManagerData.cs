/*
 * Data asset configuring the end-of-run side of a game run: reward gauges, the challenge
 * definitions instanced for each run, and the action lists GameRunManager executes when the run
 * state changes.
 */
using MagicLibrary;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Magic.Gameplay.GameRun.Challenges;

namespace Magic.Gameplay.GameRun
{
    public class GameRunManagerData : GameData
    {
        [Serializable]
        public class RewardGauge
        {
            [SerializeField]
            private int requiredPoints;

            public int RequiredPoints => this.requiredPoints;

            [SerializeField]
            private List<CollectibleReward> rewards = new List<CollectibleReward>();
            public List<CollectibleReward> Rewards => rewards;
        }

        [Serializable]
        public class CollectibleReward
        {
            [SerializeField]
            [Collectible]
            private int collectibleType;

            [SerializeField]
            private int collectibleNumber;

            public int CollectibleType => collectibleType;
            public int CollectibleNumber => collectibleNumber;
        }

        [SerializeField]
        private List<RewardGauge> endRunRewardGauges = new List<RewardGauge>();
        public List<RewardGauge> EndRunRewardGauges => endRunRewardGauges;

        /// <summary>
        /// GameRunManager creates a fresh instance of each entry at every StartRun, in this order.
        /// </summary>
        [SerializeField]
        private List<EndOfGameRunChallengeData> challenges = new List<EndOfGameRunChallengeData>();

        public List<EndOfGameRunChallengeData> Challenges => challenges;

        #region ONRUNacts


        /// <summary>
        /// Executed by GameRunManager only on a change from INACTIVE to RUNNING, not on resuming
        /// from a pause or restarting after an ended run.
        /// </summary>
        public List<GameAction> onRunStartActions = new List<GameAction>();
        /// <summary>
        /// Executed on entering FAILED, which StopRun picks when neither success flag is set.
        /// </summary>
        public List<GameAction> onRunFailedActions = new List<GameAction>();
        /// <summary>
        /// Executed on entering SUCCEED, which StopRun picks on a full or a partial success.
        /// </summary>
        public List<GameAction> onRunSucceedActions = new List<GameAction>();

        #endregion ONRUNacts

    }
}
