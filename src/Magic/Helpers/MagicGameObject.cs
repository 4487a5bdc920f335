/*
 * Static helpers for lists and game objects. They cover unique additions forwarded to the list
 * extensions, an order-insensitive list comparison, a destroy that skips missing objects, and
 * component lookups that add the component when it is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicGameObject
    {
        public static bool AddUniqueList<T>(List<T> list, T item)
        {
            return list.AddUniqueList(item);
        }

        public static bool AddUniqueList<L, T>(L list, T item) where L : IList<T>
        {
            return list.AddUniqueList<L, T>(item);
        }

        public static void AddRangeUniqueList<T>(List<T> list, List<T> items)
        {
            list.AddRangeUniqueList(items);
        }

        public static bool ListAreTheSame<T>(List<T> first, List<T> second)
        {
            // Two null lists are equal; a null list and a non-null one are not.
            if (first == null || second == null)
            {
                return first == second;
            }
            if (first.Count != second.Count)
            {
                return false;
            }
            // Each element of the first list must be in the second. With equal counts this ignores
            // order but does not count duplicates: [1,1,2] and [1,2,2] compare equal.
            for (int i = 0; i < first.Count; i++)
            {
                if (!second.Contains(first[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static void Destroy(UnityEngine.Object toDestroy)
        {
            // Unity's bool check also skips objects that were already destroyed.
            if (toDestroy)
            {
                UnityEngine.Object.Destroy(toDestroy);
            }
        }

        public static void DestroySelf(GameObject toDestroy)
        {
            Destroy(toDestroy);
        }

        public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component ? component : gameObject.AddComponent<T>();
        }

        public static Component GetOrAddComponentExactType(GameObject gameObject, Type type)
        {
            // GetComponents also returns subclasses of the type, so the exact type is matched and
            // a derived component is not returned in its place.
            Component[] components = gameObject.GetComponents(type);
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].GetType() == type)
                {
                    return components[i];
                }
            }
            return gameObject.AddComponent(type);
        }
    }
}
