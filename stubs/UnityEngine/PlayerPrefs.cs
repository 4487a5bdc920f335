// Stand-in for UnityEngine's PlayerPrefs (Unity engine, not rebuilt): kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static void SetInt(string key, int value) => ints[key] = value;

        public static void Save()
        {
        }
    }
}
