using System.Collections.Generic;

namespace Magic.Helpers
{
    public static class MagicListExtensions
    {
        public static bool IsNull<T>(T item)
        {
            return item == null || (item is UnityEngine.Object asObject && !asObject);
        }

        public static List<T> RemoveNull<T>(this List<T> list)
        {
            if (list == null)
            {
                return new List<T>();
            }
            list.RemoveAll(IsNull);
            return list;
        }

        public static bool AddUniqueList<T>(this List<T> list, T item)
        {
            if (list.Contains(item))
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
            foreach (T item in items)
            {
                list.AddUniqueList(item);
            }
        }

        public static int IndexOfCustom<T>(this IList<T> list, T item)
        {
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
    }
}
