/*
 * Thin wrappers over Unity's Debug logging, each passing an optional context object so that the
 * log entry points at it in the editor.
 */
using System;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicDebug
    {
        public static void DebugLog(string message, UnityEngine.Object context = null)
        {
            Debug.Log(message, context);
        }

        public static void DebugLogError(string message, UnityEngine.Object context = null)
        {
            Debug.LogError(message, context);
        }

        /// <summary>
        /// Logs the exception's ToString text as an error message, while DebugLogException hands
        /// the exception itself to Debug.LogException.
        /// </summary>
        public static void DebugLogError(Exception exception, UnityEngine.Object context = null)
        {
            Debug.LogError(exception.ToString(), context);
        }

        public static void DebugLogException(this Exception exception, UnityEngine.Object context = null)
        {
            Debug.LogException(exception, context);
        }

        // Logs the message as an error when the condition holds: callers pass the failing case
        public static void Assert(bool condition, string message, UnityEngine.Object context = null)
        {
            if (condition)
            {
                Debug.LogError(message, context);
            }
        }
    }
}
