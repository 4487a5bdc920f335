/*
 * Helper that adds a listener to, or removes it from, a delegate field passed by ref.
 */
using System;

namespace Magic.Helpers
{
    public static class MagicDelegate
    {
        // Adds the listener once, or removes it
        public static void RegisterDelegate<T>(ref T listeners, T listener, bool register) where T : Delegate
        {
            // Removing first keeps a repeated register from adding a second copy.
            listeners = (T)Delegate.Remove(listeners, listener);
            if (register)
            {
                listeners = (T)Delegate.Combine(listeners, listener);
            }
        }
    }
}
