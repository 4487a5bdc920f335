/*
 * Maps a life ratio to the first configured band that contains it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Sirenix.OdinInspector;

    public class LifeThresholdBehaviorData : GameData
    {
        [Serializable]
        public class Threshold
        {
            public Vector2 lifeThreshold = Vector2.zero;
            public List<GameAction> enterThresholdActions = new List<GameAction>();
            public List<GameAction> exitThresholdActions = new List<GameAction>();
            public UpdatableGameActionGroup updatableActions = new UpdatableGameActionGroup();
        }

        public List<Threshold> lifeAnimThresholds = new List<Threshold>();

        public Threshold GetThreshold(float currentLifeRatio)
        {
            foreach (var t in lifeAnimThresholds)
            {
                // Bands are (x, y]: with (0.2, 0.5), a ratio of 0.5 matches but 0.2 does not. List
                // order decides overlaps, and a ratio outside every band returns null.
                if (t.lifeThreshold.x < currentLifeRatio && currentLifeRatio <= t.lifeThreshold.y)
                {
                    return t;
                }
            }
            return null;
        }
    }
