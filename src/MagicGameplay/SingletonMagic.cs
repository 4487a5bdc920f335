using UnityEngine;

// The one instance of a manager in the scene, found when first asked for; null when the scene holds none
public class SingletonMagic<T> : MonoBehaviour where T : MonoBehaviour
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

    public static T singletonNoGet
    {
        get { return instance ? instance : null; }
    }

    public virtual void Awake()
    {
        if (!instance)
        {
            instance = this as T;
        }
    }
}
