using UnityEngine;

// Creates a new data object for a behavior (the editor saves it as an asset)
public static class ScriptableCreator
{
    public static T CreateScriptable<T>() where T : ScriptableObject
    {
        T created = ScriptableObject.CreateInstance<T>();
        created.name = typeof(T).Name;
        return created;
    }
}
