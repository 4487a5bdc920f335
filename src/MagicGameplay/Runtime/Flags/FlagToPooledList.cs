/*
 * Maps each flag to the MagicAsset dependencies it needs. At runtime, lookups go through the
 * allData dictionary, whose keys compare only by the flag's uniqueId. Unity cannot store the
 * dictionary directly, so OnBeforeSerialize flattens it into serializedData entries holding asset
 * GUID strings. OnAfterDeserialize rebuilds it through Deserialize, creating one MagicAsset per
 * non-empty GUID. GenerateData and ExtractDataFrom are empty virtual hooks for subclasses to fill
 * the map.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

[Serializable]
public class FlagToPooledList : SingletonSerializedScriptableObject<FlagToPooledList>
{
    /// <summary>
    /// Dictionary key whose identity is uniqueId alone; the flag reference and name only travel
    /// with it.
    /// </summary>
    [Serializable]
    protected struct SerializableFlag
    {
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        public Flag flag;

        [HideInInspector] public int uniqueId;

        [HideInInspector] public string name;

        /// <summary>
        /// A null flag gets id -1 and the name "UnknownFlag", so it equals Invalid, and Deserialize
        /// drops such entries.
        /// </summary>
        public SerializableFlag(Flag flag)
        {
            this.flag = flag;
            if (flag)
            {
                uniqueId = flag.UniqueID;
                name = flag.name;
            }
            else
            {
                uniqueId = -1;
                name = "UnknownFlag";
            }
        }

        public SerializableFlag(Flag flag, int uniqueID, string name)
        {
            this.flag = flag;
            uniqueId = uniqueID;
            this.name = name;
        }

        public SerializableFlag(SerializableFlag serializableFlag)
        {
            flag = serializableFlag.flag;
            uniqueId = serializableFlag.uniqueId;
            name = serializableFlag.name;
        }

        /// <summary>
        /// Hash and Equals both use only uniqueId, which keeps dictionary lookups consistent with
        /// equality.
        /// </summary>
        public override int GetHashCode()
        {
            return uniqueId;
        }

        /// <summary>
        /// The comparison always ends in Equals, so two values are equal exactly when their
        /// uniqueId values match, whatever their flag or name.
        /// </summary>
        public static bool operator ==(SerializableFlag obj1, SerializableFlag obj2)
        {
            if (ReferenceEquals(obj1, null))
            {
                return ReferenceEquals(obj2, null);
            }

            return obj1.Equals(obj2);
        }

        public static bool operator !=(SerializableFlag obj1, SerializableFlag obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Any object that is not a SerializableFlag is unequal. Two different flag assets with the
        /// same uniqueId count as the same key.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            SerializableFlag other;
            if (obj is SerializableFlag s)
            {
                other = (SerializableFlag)obj;
            }
            else
            {
                return false;
            }

            return uniqueId == other.uniqueId;
        }

        public static readonly SerializableFlag Invalid = new SerializableFlag(null, -1, null);
    }

    #region OLD

    /// <summary>
    /// Flat, Unity-serializable form of one dictionary entry, storing dependencies as GUID strings
    /// instead of MagicAsset objects.
    /// </summary>
    [Serializable]
    private class SerializableEntry
    {
        [SerializeField]
        private SerializableFlag serializedFlag;

        public List<string> dependencies;

        public Flag FlagAsset
        {
            get { return serializedFlag.flag; }
        }

        public SerializableFlag FlagData
        {
            get { return serializedFlag; }
        }

        public int UniqueID
        {
            get { return serializedFlag.uniqueId; }
        }

        public string name
        {
            get { return serializedFlag.name; }
        }

        /// <summary>
        /// Copies each asset's Guid in list order; assets must not be null.
        /// </summary>
        public SerializableEntry(SerializableFlag flag, List<MagicAsset> assets)
        {
            serializedFlag = flag;
            dependencies = new List<string>();
            for (int i = 0; i < assets.Count; i++)
            {
                dependencies.Add(assets[i].Guid);
            }
        }
    }

    #endregion

    /// <summary>
    /// Rebuilt from allData before each save and read back into allData after each load.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private List<SerializableEntry> serializedData;

    // ReSharper disable once InconsistentNaming
    [Space(25)]
    protected Dictionary<SerializableFlag, List<MagicAsset>> allData = new Dictionary<SerializableFlag, List<MagicAsset>>();

    public virtual void GenerateData()
    {
    }

    /// <summary>
    /// Finds the stored flag with the same uniqueId by scanning every key, so callers get the
    /// instance kept in this asset; returns null for a null flag or no match.
    /// </summary>
    public Flag GetSharedFlag(Flag flagReference)
    {
        if (allData != null && flagReference)
        {
            foreach (KeyValuePair<SerializableFlag, List<MagicAsset>> pair in allData)
            {
                if (flagReference.UniqueID == pair.Key.uniqueId)
                {
                    return pair.Key.flag;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Matches by stored name and returns the first hit in dictionary enumeration order, or null
    /// when none matches.
    /// </summary>
    public Flag GetFlag(string flagName)
    {
        foreach (KeyValuePair<SerializableFlag, List<MagicAsset>> pair in allData)
        {
            if (pair.Key.name == flagName)
            {
                return pair.Key.flag;
            }
        }

        return null;
    }

    /// <summary>
    /// A null or unknown flag gets a new empty list. A hit returns the stored list itself, not a
    /// copy, so changing it changes this map. The key is built with new SerializableFlag(key), so
    /// the lookup is by UniqueID.
    /// </summary>
    public List<MagicAsset> GetData(Flag key)
    {
        if (key == null)
        {
            return new List<MagicAsset>();
        }

        List<MagicAsset> dependencies = null;


        if (allData != null && key != null)
        {
            if (allData.TryGetValue(new SerializableFlag(key), out dependencies))
            {
                return dependencies;
            }
        }

        if (DebugParameters.LogLoading)
        {
            try
            {
            }
            catch
            {
            }
        }

        return new List<MagicAsset>();
    }

    protected virtual void ExtractDataFrom(ASG_Group.ASG_GroupFlagToData from)
    {
    }

    /// <summary>
    /// Always starts from a fresh dictionary. Entries with a missing flag asset or id -1 are
    /// dropped, a null dependency list becomes an empty one and blank GUIDs are skipped. When two
    /// entries share an id, the later one overwrites the earlier through the indexer.
    /// </summary>
    protected void Deserialize()
    {
        allData = new Dictionary<SerializableFlag, List<MagicAsset>>();

        if (serializedData == null || serializedData.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < serializedData.Count; i++)
        {
            SerializableEntry entry = serializedData[i];
            if (entry.FlagAsset == null || entry.UniqueID == -1)
            {
                continue;
            }

            List<MagicAsset> dependencies = new List<MagicAsset>();

            if (entry.dependencies == null)
            {
                allData[entry.FlagData] = dependencies;
                continue;
            }

            foreach (string dependency in entry.dependencies)
            {
                if (!string.IsNullOrEmpty(dependency))
                {
                    dependencies.Add(new MagicAsset(dependency));
                }
            }

            allData[entry.FlagData] = dependencies;
        }
    }

    /// <summary>
    /// Rebuilds allData after the base class has finished its own deserialization.
    /// </summary>
    protected override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        Deserialize();
    }

    /// <summary>
    /// Starts a new list on every save, so an empty map saves an empty list and no stale entries
    /// remain.
    /// </summary>
    protected override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        serializedData = new List<SerializableEntry>();
        if (allData == null || allData.Count <= 0)
        {
            return;
        }

        foreach (KeyValuePair<SerializableFlag, List<MagicAsset>> pair in allData)
        {
            serializedData.Add(new SerializableEntry(pair.Key, pair.Value));
        }
    }
}
