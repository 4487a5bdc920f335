/*
 * Lists the pooled UI assets that gameplay spawns, and recycles life bars. GetProgressBarUI takes
 * a bar from the free stack of the requested kind, skipping destroyed ones, and spawns a new one
 * from the pool when that stack is empty. SetProgressBarUI pushes a bar back for the next request.
 * Completed end of run challenges are kept in a list that is not serialized, and each one also
 * spawns the completion UI.
 */
using System;
using System.Collections.Generic;
using Magic.Gameplay.GameRun.Challenges;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

// The interface prefabs the gameplay spawns (life bars, input icons, pickables), and the life bars given back for reuse
public class GenericUIObjectsList : SingletonSerializedScriptableObject<GenericUIObjectsList>
{
    public List<MagicAsset> assets = new List<MagicAsset>();
    public MagicAsset InputListenerUI;
    public MagicAsset pickablePrefab;
    public MagicAsset lifeBar;
    public MagicAsset bossLifeBar;
    public MagicAsset challengeCompletedUI;

    [NonSerialized]
    public readonly List<EventBasedEndOfGameRunChallenge> completedChallenges = new List<EventBasedEndOfGameRunChallenge>();

    private readonly Stack<ProgressBarUI> freeLifeBars = new Stack<ProgressBarUI>();
    private readonly Stack<ProgressBarUI> freeBossLifeBars = new Stack<ProgressBarUI>();

    public static MagicAsset GetAsset(string assetName)
    {
        // A linear search by name: the first match wins when names repeat, and the result is null
        // when none matches.
        return Instance.assets.Find(a => a != null && a.AssetName == assetName);
    }

    public ProgressBarUI GetProgressBarUI(bool boss)
    {
        Stack<ProgressBarUI> free = boss ? freeBossLifeBars : freeLifeBars;
        while (free.Count > 0)
        {
            ProgressBarUI bar = free.Pop();
            // A destroyed bar tests false through Unity's object check, so it is dropped and the
            // next one is popped.
            if (bar)
            {
                return bar;
            }
        }
        GameObject spawned = PoolManager.Instantiate(boss ? bossLifeBar : lifeBar).Item1;
        // Searches children, inactive ones included, and gives null when the pool returned no
        // object.
        return spawned ? spawned.GetComponentInChildren<ProgressBarUI>(true) : null;
    }

    public void SetProgressBarUI(bool boss, ProgressBarUI bar)
    {
        (boss ? freeBossLifeBars : freeLifeBars).Push(bar);
    }

    public void OnEventBasedEndOfGameRunChallengeCompleted(EventBasedEndOfGameRunChallenge challenge)
    {
        completedChallenges.Add(challenge);
        PoolManager.Instantiate(challengeCompletedUI);
    }
}
