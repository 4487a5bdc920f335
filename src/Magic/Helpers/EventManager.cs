/*
 * Routes messages by key to callbacks kept in one static dictionary. AddListener stores a callback
 * under a key, SendMessage calls each callback under that key with the sender, and RemoveListener
 * takes one out. Enum keys become their int value, so an enum and the int it equals reach the same
 * listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    // Messages by key (an int, an enum or a string); each listener gets the sender, or null
    public static class EventManager
    {
        private static readonly Dictionary<object, List<Action<object>>> listeners = new Dictionary<object, List<Action<object>>>();

        private static object Key(object key)
        {
            // Keys of different enum types with the same value share one list.
            return key is Enum ? Convert.ToInt32(key) : key;
        }

        public static void AddListener(object key, Action<object> listener, bool unique = true)
        {
            if (!listeners.TryGetValue(Key(key), out List<Action<object>> list))
            {
                list = new List<Action<object>>();
                listeners[Key(key)] = list;
            }
            // With unique, a listener already under the key is not added again. Without it, the
            // listener is called once for each time it was added.
            if (!unique || !list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        public static void RemoveListener(object key, Action<object> listener, bool all = true)
        {
            if (listeners.TryGetValue(Key(key), out List<Action<object>> list))
            {
                list.Remove(listener);
            }
        }

        public static void SendMessage(object key)
        {
            SendMessage(null, key, false);
        }

        public static void SendMessage(object key, bool log)
        {
            SendMessage(null, key, log);
        }

        public static void SendMessage(object sender, object key)
        {
            SendMessage(sender, key, false);
        }

        public static void SendMessage(object sender, object key, bool log)
        {
            if (log)
            {
                Debug.Log("EventManager message " + key);
            }
            if (listeners.TryGetValue(Key(key), out List<Action<object>> list))
            {
                // Iterating a copy lets a listener add or remove listeners during the send without
                // breaking the loop.
                foreach (Action<object> listener in list.ToArray())
                {
                    listener(sender);
                }
            }
        }

        public static void SendDelayedMessage(object sender, object key, float delay)
        {
            // The sender and key are captured now, and the send runs after the delay.
            MagicUtility.RunAfter(() => SendMessage(sender, key), delay);
        }
    }
}
