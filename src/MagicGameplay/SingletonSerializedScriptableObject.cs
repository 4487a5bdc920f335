using Sirenix.OdinInspector;
using UnityEngine;

// A SingletonScriptableObject serialized by Odin
public class SingletonSerializedScriptableObject<T> : SerializedScriptableObject where T : ScriptableObject
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
            {
                instance = Resources.Load(typeof(T).Name) as T;
            }
            if (!instance && !typeof(T).IsAbstract)
            {
                instance = CreateInstance<T>();
            }
            return instance;
        }
    }
}
