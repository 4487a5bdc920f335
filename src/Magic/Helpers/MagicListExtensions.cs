/*
 * Loop-based list helpers. They remove null and destroyed Unity objects, add items only when
 * absent, search with the default equality comparer, pick the index of a minimum and build a list
 * without duplicates. The IList forms search through IndexOfCustom, and the List forms use
 * List.Contains.
 */
using System.Collections.Generic;

namespace Magic.Helpers
{
    public static class MagicListExtensions
    {
        public static bool IsNull<T>(T item)
        {
            // A destroyed Unity object is not null in C# but tests false through Unity's bool
            // operator, so both cases count as null here.
            return item == null || (item is UnityEngine.Object asObject && !asObject);
        }

        public static List<T> RemoveNull<T>(this List<T> list)
        {
            // A null list gives a new empty list rather than null, so callers can chain on the
            // result.
            if (list == null)
            {
                return new List<T>();
            }
            // RemoveAll edits the list in place, and that same list is returned.
            list.RemoveAll(IsNull);
            return list;
        }

        public static bool AddUniqueList<T>(this List<T> list, T item)
        {
            // Returns false when the item is already present and true when it was added.
            if (list.Contains(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        public static bool AddUniqueList<L, T>(this L list, T item) where L : IList<T>
        {
            if (list.ContainsCustom(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        public static void AddRangeUniqueList<T>(this List<T> list, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            // Duplicates within items are added once, since each item is checked against the list
            // as it grows.
            foreach (T item in items)
            {
                list.AddUniqueList(item);
            }
        }

        public static int IndexOfCustom<T>(this IList<T> list, T item)
        {
            // EqualityComparer.Default uses IEquatable when the type has it and Equals otherwise,
            // and it handles null items.
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool ContainsCustom<T>(this IList<T> list, T item)
        {
            return list.IndexOfCustom(item) != -1;
        }

        public static T FirstCustom<T>(this IList<T> list)
        {
            return list.Count > 0 ? list[0] : default;
        }

        public static bool ContainsOneOf<T>(this IList<T> list, IList<T> items)
        {
            // Returns true as soon as any element of items is in the list; an empty items list
            // gives false.
            for (int i = 0; i < items.Count; i++)
            {
                if (list.ContainsCustom(items[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool AnyCustom<T>(this IList<T> list, System.Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                {
                    return true;
                }
            }
            return false;
        }

        // Swaps the items at the two indexes
        public static void ExchangeToValuesList<T>(this IList<T> list, int first, int second)
        {
            T item = list[first];
            list[first] = list[second];
            list[second] = item;
        }

        // Index of the item whose value is the smallest, -1 when empty
        public static int MinIndexCustom<T>(this IList<T> list, System.Func<T, float> value)
        {
            int index = -1;
            float min = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                float v = value(list[i]);
                // The index == -1 check lets the first item win even when its value is not below
                // float.MaxValue. For example, values [MaxValue] give 0 rather than -1.
                if (index == -1 || v < min)
                {
                    min = v;
                    index = i;
                }
            }
            return index;
        }

        // A new list with each item once, in the order first met
        public static List<T> DistinctList<T>(this List<T> list)
        {
            List<T> result = new List<T>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                // Contains on the growing result makes this quadratic in the list's length.
                if (!result.Contains(list[i]))
                {
                    result.Add(list[i]);
                }
            }
            return result;
        }
    }
}
