/*
 * Static helpers over the per-player statistics stored on each
 * PlayerHardwareHandler.HardwareControllerAndInfo. Current-map data is always read through
 * GetAllDataCopy. Scoring passes that copy to the singleton's statsToScore. Checkpoints snapshot a
 * copy for every non-null hardware entry into lastCheckpointStatsValues. The base
 * PerMapStatistics, AllData and StatsToScore only supply hooks: empty data, an empty log and a
 * score of zero. Lookups return 0 or null when the hardware, singleton or scorer is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Packages.MagicContent;
using Magic.Packages.MagicContent.Runtime;
using Magic.Savings;
using UnityEngine;

public class StatisticsManager : SingletonNoEdit<StatisticsManager>
{
    /// <summary>
    /// NewCheckpoint and SaveAllDataFromCurrentMapToFileThenReset replace this dictionary rather
    /// than clear it, so anyone holding the old one keeps the old snapshot.
    /// </summary>
    public static Dictionary<PlayerHardwareHandler.HardwareControllerAndInfo, PerMapStatistics.AllData>
        lastCheckpointStatsValues =
            new Dictionary<PlayerHardwareHandler.HardwareControllerAndInfo, PerMapStatistics.AllData>();

    public class PerMapStatistics
    {
        public PerMapStatistics()
        {
            // Reset is virtual, so a subclass override runs here, before the subclass's own
            // constructor body.
            Reset();
        }

        public virtual void Reset(AllData newValue = null)
        {
        }

        public virtual AllData GetAllDataCopy()
        {
            return new AllData();
        }

        public class AllData
        {
            /// <summary>
            /// Delegates to the singleton's scorer, giving 0 when the singleton or scorer is
            /// absent.
            /// </summary>
            public virtual float ConvertToScore()
            {
                float score = 0;
                if (SingletonNoEdit<StatisticsManager>.singleton != null &&
                    SingletonNoEdit<StatisticsManager>.singleton.statsToScore != null)
                {
                    score = SingletonNoEdit<StatisticsManager>.singleton.statsToScore.GetScore(this);
                }

                return score;
            }

            public virtual string GetAllDataLog()
            {
                return "";
            }
        }
    }


    /// <summary>
    /// Covers the full hardwareController list, not only active entries, and skips nulls.
    /// Dictionary.Add throws if one hardware entry appears twice.
    /// </summary>
    public static void NewCheckpoint()
    {
        lastCheckpointStatsValues =
            new Dictionary<PlayerHardwareHandler.HardwareControllerAndInfo, PerMapStatistics.AllData>();
        foreach (PlayerHardwareHandler.HardwareControllerAndInfo hardware in PlayerHardwareHandler.hardwareController)
        {
            if (hardware != null)
            {
                lastCheckpointStatsValues.Add(hardware, GetAllDataForCurrentMap(hardware));
            }
        }
    }

    /// <summary>
    /// Computes score and data for each active hardware entry; the results are not kept or logged
    /// here.
    /// </summary>
    public static void DebugLogAllDataPerMap()
    {
        foreach (PlayerHardwareHandler.HardwareControllerAndInfo hardware in PlayerHardwareHandler.ActiveHardwareController)
        {
            GetScoreForCurrentMap(hardware);
            GetAllDataForCurrentMap(hardware);
        }
    }

    /// <summary>
    /// Resolves the player to its hardware entry and returns 0 when there is none.
    /// </summary>
    public static float GetScoreForCurrentMap(UserControllableSimple controller)
    {
        float returnValue = 0;
        PlayerHardwareHandler.HardwareControllerAndInfo hardware =
            PlayerHardwareHandler.GetHardWareFromPlayer(controller);
        if (hardware != null)
        {
            returnValue = GetScoreForCurrentMap(hardware);
        }

        return returnValue;
    }

    public static float GetScoreForCurrentMap(PlayerHardwareHandler.HardwareControllerAndInfo hardware)
    {
        float returnValue = 0;
        if (hardware != null && SingletonNoEdit<StatisticsManager>.singleton != null &&
            SingletonNoEdit<StatisticsManager>.singleton.statsToScore != null)
        {
            returnValue =
                SingletonNoEdit<StatisticsManager>.singleton.statsToScore.GetScore(
                    hardware.perMapStatistics.GetAllDataCopy());
        }

        return returnValue;
    }

    /// <summary>
    /// Returns null when the player has no hardware entry.
    /// </summary>
    public static PerMapStatistics.AllData GetAllDataForCurrentMap(UserControllableSimple controller)
    {
        PerMapStatistics.AllData returnValue = null;
        PlayerHardwareHandler.HardwareControllerAndInfo hardware =
            PlayerHardwareHandler.GetHardWareFromPlayer(controller);
        if (hardware != null)
        {
            returnValue = GetAllDataForCurrentMap(hardware);
        }

        return returnValue;
    }

    public static PerMapStatistics.AllData GetAllDataForCurrentMap(
        PlayerHardwareHandler.HardwareControllerAndInfo hardware)
    {
        PerMapStatistics.AllData returnValue = null;
        if (hardware != null)
        {
            returnValue = hardware.perMapStatistics.GetAllDataCopy();
        }

        return returnValue;
    }

    /// <summary>
    /// Only swaps in an empty checkpoint dictionary; the per-hardware statistics are not touched.
    /// </summary>
    public static void SaveAllDataFromCurrentMapToFileThenReset()
    {
        lastCheckpointStatsValues =
            new Dictionary<PlayerHardwareHandler.HardwareControllerAndInfo, PerMapStatistics.AllData>();
    }

    public static void ResetAllHardwarePerMapData(bool resetLiveLost = true)
    {
        // Calls Reset with no argument on each non-null statistics object.
        if (PlayerHardwareHandler.hardwareController != null)
        {
            foreach (PlayerHardwareHandler.HardwareControllerAndInfo hard in PlayerHardwareHandler.hardwareController)
            {
                if (hard != null)
                {
                    if (hard.perMapStatistics != null)
                    {
                        hard.perMapStatistics.Reset();
                    }
                }
            }
        }
    }

    /// <summary>
    /// One copy per hardware entry that has statistics, in list order. Skipped entries mean indices
    /// need not match hardwareController.
    /// </summary>
    public static PerMapStatistics.AllData[] GetPerMapDataFromAllPlayers()
    {
        return PlayerHardwareHandler.hardwareController.Where(hard => hard != null && hard.perMapStatistics != null)
            .Select(hard => hard.perMapStatistics.GetAllDataCopy()).ToArray();
    }

    [Serializable]
    public class StatsToScore
    {
        public StatsToScore()
        {
        }

        /// <summary>
        /// The base scorer yields 0, and the clamp keeps the result at or above zero.
        /// </summary>
        public virtual float GetScore(PerMapStatistics.AllData allData)
        {
            float score = 0;

            return Mathf.Max(0, score);
        }
    }

    /// <summary>
    /// When null, every score lookup returns 0.
    /// </summary>
    public StatsToScore statsToScore;
}
