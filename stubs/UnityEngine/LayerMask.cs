// Stand-in for UnityEngine's LayerMask (Unity engine, not rebuilt).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            Array.Copy(layerNames, names, layerNames.Length);
        }

        int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Outside Unity's names: the project's layer table (Unity's Tags and Layers settings).
        public static void SetLayerName(int layer, string layerName)
        {
            names[layer] = string.IsNullOrEmpty(layerName) ? null : layerName;
        }

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
