using Sirenix.OdinInspector;
using UnityEngine;

// A SingletonMagic serialized by Odin: found in the scene the same way
public class SerializedSingletonMagic<T> : SerializedMonoBehaviour where T : MonoBehaviour
{
    public static T singleton
    {
        get { return SingletonMagic<T>.singleton; }
    }

    public virtual void Awake()
    {
    }
}
