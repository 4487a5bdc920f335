/*
 * Lets Unity save a dictionary: before saving, its pairs are copied into two parallel lists, and
 * after loading, the dictionary is rebuilt from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A dictionary the inspector can edit and the asset can save
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField] private List<TKey> keys = new List<TKey>();
    [SerializeField] private List<TValue> values = new List<TValue>();

    public void OnBeforeSerialize()
    {
        // Cleared first, so the lists hold only the current pairs, in the dictionary's enumeration
        // order.
        keys.Clear();
        values.Clear();
        foreach (KeyValuePair<TKey, TValue> pair in this)
        {
            keys.Add(pair.Key);
            values.Add(pair.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        // Only pairs present in both lists are kept: 3 keys and 2 values give 2 entries. The
        // indexer makes a duplicate key keep its last value instead of throwing.
        int count = Math.Min(keys.Count, values.Count);
        for (int i = 0; i < count; i++)
            this[keys[i]] = values[i];
    }
}

[Serializable]
public class SerializableStringDictionary : SerializableDictionary<string, string>
{
}

[Serializable]
public class SerializableStringFloatDictionary : SerializableDictionary<string, float>
{
}

[Serializable]
public class SerializableStringVector2Dictionary : SerializableDictionary<string, Vector2>
{
}
