using Sirenix.OdinInspector;
using UnityEngine;

// A SingletonScriptableObject serialized by Odin: the same one asset of its type
public class SingletonSerializedScriptableObject<T> : SerializedScriptableObject where T : ScriptableObject
{
    public static T Instance
    {
        get { return SingletonScriptableObject<T>.Instance; }
    }
}
