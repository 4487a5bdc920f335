using UnityEngine;

// The one settings asset of its type, loaded from Resources under the type's name
public class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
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

    public static T InstanceNoGet
    {
        get { return instance ? instance : null; }
    }

    public virtual void Awake()
    {
    }
}
