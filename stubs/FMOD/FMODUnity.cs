// Stand-in for FMOD for Unity's RuntimeManager and inspector attributes (Firelight Technologies).
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        // Events play on the master bus: routing lives in the FMOD Studio project, which is not here.
        public static EventInstance CreateInstance(string path)
        {
            return EventInstance.Create(path, "bus:/");
        }

        public static Bus GetBus(string path)
        {
            return new Bus { path = path };
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : PropertyAttribute
    {
    }
}
