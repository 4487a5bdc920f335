// Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey (Unity engine, not rebuilt).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These are plain public arrays, so changing one element of colorKeys or alphaKeys changes
        /// the gradient at once. Unity's properties hand out copies, so the same edit there has no
        /// effect.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = colorKeys.Length;
            if (n > 0)
            {
                GradientColorKey[] keys = (GradientColorKey[])colorKeys.Clone();
                Array.Sort(keys, (p, q) => p.time.CompareTo(q.time));
                int i = 0;
                while (i < n && keys[i].time < time)
                {
                    i++;
                }
                if (i == 0 || i == n)
                {
                    c = keys[i == 0 ? 0 : n - 1].color;
                }
                else
                {
                    GradientColorKey k0 = keys[i - 1], k1 = keys[i];
                    c = Color.Lerp(k0.color, k1.color, Mathf.InverseLerp(k0.time, k1.time, time));
                }
            }
            c.a = 1f;
            n = alphaKeys.Length;
            if (n > 0)
            {
                GradientAlphaKey[] keys = (GradientAlphaKey[])alphaKeys.Clone();
                Array.Sort(keys, (p, q) => p.time.CompareTo(q.time));
                int i = 0;
                while (i < n && keys[i].time < time)
                {
                    i++;
                }
                c.a = i == 0 ? keys[0].alpha : i == n ? keys[n - 1].alpha
                    : Mathf.Lerp(keys[i - 1].alpha, keys[i].alpha, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            }
            return c;
        }
    }
}
