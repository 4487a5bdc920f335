/*
 * Editor-side resource map from MagicAsset keys to Flag values. Unity persists it through a
 * dictionary subclass that copies its pairs into a serialized entry list before serialization and
 * rebuilds itself from that list afterwards. GetResourceForAsset looks up an asset's flag and
 * returns the pooled-asset list that FlagToPooledList holds for it. OnFixContent walks a snapshot
 * of the map and, depending on the fix-type bits, logs issues and reports whether the map needs
 * saving. OnDelete drops an asset's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class FlagMapper : SingletonScriptableObject<FlagMapper>, IScannableResourceMap, ISerializationCallbackReceiver
{
    /// <summary>
    /// One persisted key-value pair, hidden from the inspector and read-only after construction.
    /// </summary>
    [Serializable]
    protected class SerializedMapEntry
    {
        [SerializeField, HideInInspector]
        private MagicAsset asset;
        [SerializeField, HideInInspector]
        private Flag flag;

        public MagicAsset Asset
        {
            get { return this.asset; }
        }
        public Flag Flag
        {
            get { return this.flag; }
        }

        public SerializedMapEntry(MagicAsset asset, Flag flag)
        {
            this.asset = asset;
            this.flag = flag;
        }
    }
    
    /// <summary>
    /// Unity does not serialize Dictionary, so Serialize and Deserialize mirror the pairs through
    /// serializedContent around each serialization pass.
    /// </summary>
    [Serializable]
    protected class SerializedMap : Dictionary<MagicAsset, Flag>
    {
        [SerializeField, HideInInspector]
        private List<SerializedMapEntry> serializedContent = new List<SerializedMapEntry>();

        public void Serialize()
        {
            this.serializedContent.Clear();

            foreach (var entry in this)
            {
                this.serializedContent.Add(new SerializedMapEntry(entry.Key, entry.Value));
            }
        }

        public void Deserialize()
        {
            this.Clear();
            for (int i = 0; i < this.serializedContent.Count; i++)
            {
                // Indexer assignment lets a later duplicate key overwrite an earlier one instead
                // of throwing, as Add would.
                this[this.serializedContent[i].Asset] = this.serializedContent[i].Flag;
            }
        }
    }
    
    [SerializeField] protected SerializedMap map = new SerializedMap();
    
    
    public void OnInspect(MagicAsset asset)
    {
    }

    public List<MagicAsset> GetResourceForAsset(MagicAsset asset)
    {
        if (this.map.TryGetValue(asset, out var v))
        {
            return  SingletonSerializedScriptableObject<FlagToPooledList>.Instance.GetData(v);
        }

        // A miss returns a new empty list rather than a shared one.
        return new List<MagicAsset>();
    }
    
    private bool FixMissingRefeferenceKey(KeyValuePair<MagicAsset, Flag> entry, List<string> issues)
    {
        return false;
    }

    /// <summary>
    /// Rereads the map entry after OnScan. A null value is logged and removed, and a changed value
    /// is logged and reported as needing a save. Removal and unchanged entries both return false.
    /// </summary>
    private bool UpdateEntry(KeyValuePair<MagicAsset, Flag> entry, List<string> issues)
    {
        var f = entry.Value;
        this.OnScan(entry.Key);
        if (this.map[entry.Key] == null)
        {
            if (issues != null)
                issues.Add(string.Format("Remove FlagMapper null entry at key {0}", entry.Key));
            this.map.Remove(entry.Key);
        }
        else if (this.map[entry.Key]!=f)
        {
            if (issues != null)
                issues.Add(string.Format("Update FlagMapper entry {0}", entry.Key));
            return true;
        }

        return false;
    }

    public bool OnFixContent(EResourceMapFixType fixType, List<string> issues)
    {
        bool needToSave = false;
        // Iterates a ToList copy because UpdateEntry may remove entries, which would invalidate a
        // live dictionary enumerator.
        foreach (var entry in this.map.ToList())
        {
            // The missing-key fix is tried first; the update branch runs only when that fix
            // reports nothing.
            if ((fixType & EResourceMapFixType.FixMissingRefeferenceKey) > 0 &&
                this.FixMissingRefeferenceKey(entry, issues))
            {
                needToSave = true;
            }
            else if ((fixType & EResourceMapFixType.UpdateContent) > 0 &&
                this.UpdateEntry(entry, issues))
            {
                needToSave = true;
            }
        }

        return needToSave;
    }

    public void OnScan(MagicAsset asset)
    {
    }

    public void OnDelete(MagicAsset asset)
    {
        // Assets with no entry are ignored without logging.
        if (this.map.TryGetValue(asset, out var v))
        {
            this.map.Remove(asset);
            Debug.Log("FlagMapper - " + asset +" removed.");
        }
    }
    
    public void OnBeforeSerialize()
    {
        this.map.Serialize();
    }

    public void OnAfterDeserialize()
    {
        this.map.Deserialize();
    }
    
}
