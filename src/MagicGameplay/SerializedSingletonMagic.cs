using Sirenix.OdinInspector;
using UnityEngine;

// A SingletonMagic serialized by Odin
public class SerializedSingletonMagic<T> : SerializedMonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T singleton
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    public virtual void Awake()
    {
        if (!instance)
        {
            instance = this as T;
        }
    }
}
