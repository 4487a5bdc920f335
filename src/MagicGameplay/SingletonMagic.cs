using UnityEngine;

// The one instance of a manager in the scene: found, or made when first asked for (an abstract one only found)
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
            if (!instance && !typeof(T).IsAbstract)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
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
