using System;
using System.Collections.Generic;
using UnityEngine;

// A dictionary the inspector can edit and the asset can save
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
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
