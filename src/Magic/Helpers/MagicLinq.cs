/*
 * List helpers written as plain loops. They copy into a reused destination list, take the min or
 * max of a selected float, and return the last element.
 */
using System;
using System.Collections.Generic;

namespace Magic.Helpers
{
    public static class MagicLinq
    {
        // Makes the destination hold the same elements as the source, without allocating when it exists
        public static void CopyToCustom<T>(this List<T> source, ref List<T> destination)
        {
            // A null destination is created; a null source leaves the destination empty.
            if (destination == null)
            {
                destination = new List<T>();
            }
            destination.Clear();
            if (source != null)
            {
                destination.AddRange(source);
            }
        }

        public static void CopyToCustomEnumerable<T>(this IEnumerable<T> source, ref List<T> destination)
        {
            if (destination == null)
            {
                destination = new List<T>();
            }
            destination.Clear();
            if (source != null)
            {
                destination.AddRange(source);
            }
        }

        public static float MinCustom<T>(this List<T> list, Func<T, float> selector)
        {
            // An empty list gives float.MaxValue here and float.MinValue in MaxCustom, so callers
            // must treat those values as meaning no element.
            float min = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                min = Math.Min(min, selector(list[i]));
            }
            return min;
        }

        public static float MaxCustom<T>(this List<T> list, Func<T, float> selector)
        {
            float max = float.MinValue;
            for (int i = 0; i < list.Count; i++)
            {
                max = Math.Max(max, selector(list[i]));
            }
            return max;
        }

        public static T LastCustom<T>(this List<T> list)
        {
            // An empty list gives the default of T, which is null for reference types.
            return list.Count > 0 ? list[list.Count - 1] : default;
        }
    }
}
