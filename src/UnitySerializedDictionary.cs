/*
 * Dictionary that Unity can serialize: before serialization it copies its entries into parallel
 * key and value lists, and after deserialization it rebuilds itself from them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    [HideInInspector]
    private List<TKey> keyData = new List<TKey>();

    [SerializeField]
    [HideInInspector]
    private List<TValue> valueData = new List<TValue>();

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        Clear();
        // Pairs items up to the shorter list and drops the rest; for a duplicate key the last
        // value wins.
        for (int i = 0; i < keyData.Count && i < valueData.Count; i++)
        {
            this[keyData[i]] = valueData[i];
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        keyData.Clear();
        valueData.Clear();
        foreach (KeyValuePair<TKey, TValue> entry in this)
        {
            keyData.Add(entry.Key);
            valueData.Add(entry.Value);
        }
    }

    public List<TKey> GetAllKeys()
    {
        // Returns the serialized key list itself, which holds the keys as of the last
        // serialization, not the live entries.
        return keyData;
    }
}
