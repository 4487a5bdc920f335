// Stand-in for UnityEngine's ScriptableObject (Unity engine, not rebuilt).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Cloner.Create(type);
            Cloner.FillSerializedDefaults(so);
            EngineLoop.Register(so);
            return so;
        }
    }
}
