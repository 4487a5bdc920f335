/*
 * Keeps a serialized dictionary from MagicAsset to RandomList on a singleton ScriptableObject and
 * implements the resource-map hooks for scanning, fixing and deleting entries. GetRandomList reads
 * that dictionary, and OnFixContent walks a copy of it, trying the key fix before the value update
 * for each entry.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class RandomListMapper : SingletonSerializedScriptableObject<RandomListMapper>, IScannableResourceMap
{
    [OdinSerialize] protected Dictionary<MagicAsset, RandomList> map = new Dictionary<MagicAsset, RandomList>();

    #region static
    public static RandomList GetRandomList(MagicAsset asset)
    {
        RandomList result = null;

        var unused = Instance;

        // TryGetValue leaves result null when the asset has no entry, so callers get null rather
        // than an exception for unknown assets.
        Instance.map.TryGetValue(asset, out result);
        return result;
    }
    #endregion

    public void OnInspect(MagicAsset asset) {}

    public List<MagicAsset> GetResourceForAsset(MagicAsset asset) => new();

    private bool FixMissingReferenceKey(KeyValuePair<MagicAsset, RandomList> entry, List<string> issues) => false;

    private bool UpdateEntry(KeyValuePair<MagicAsset, RandomList> entry, List<string> issues)
    {
        var prev = entry.Value;
        OnScan(entry.Key);
        // The value taken before OnScan is compared with the one now in the map; only a difference
        // counts as an update and is reported.
        if (prev != map[entry.Key])
        {
            issues?.Add($"Update {nameof(RandomListMapper)} entry {entry.Key}.");
            return true;
        }
        return false;
    }

    public bool OnFixContent(EResourceMapFixType fixType, List<string> issues)
    {
        // The loop runs over a snapshot because a Dictionary cannot be modified while it is being
        // enumerated.
        var itemInMap = map.ToList();

        var itemFixed = false;
        foreach (var entry in itemInMap)
        {
            // The fix types are bit flags; with both set, UpdateEntry runs only for entries whose
            // key fix returned false.
            if((fixType & EResourceMapFixType.FixKey) > 0 && FixMissingReferenceKey(entry, issues))
                itemFixed = true;

            else if((fixType & EResourceMapFixType.UpdateValues) > 0 && UpdateEntry(entry, issues))
                itemFixed = true;
        }

        return itemFixed;
    }

    public void OnScan(MagicAsset asset) {}

    public void OnDelete(MagicAsset asset)
    {
        // Removal and the log happen only when the asset actually had an entry.
        if (map.TryGetValue(asset, out RandomList prefabStats))
        {
            map.Remove(asset);
            Debug.Log($"{nameof(RandomListMapper)} - " + asset + " removed.");
        }
    }
}
