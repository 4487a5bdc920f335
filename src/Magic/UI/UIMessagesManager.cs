/*
 * Keeps shown messages in a static dictionary keyed by ids from a static counter.
 * StartShowingMessage returns the new id. WaitAndHide, run as a coroutine, removes that message
 * after a delay in unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.UI
{
    // Messages shown to the player, each under an id until hidden
    public class UIMessagesManager : SingletonNoEdit<UIMessagesManager>
    {
        public static readonly Dictionary<int, string> shownMessages = new Dictionary<int, string>();
        private static int lastId;

        public static int StartShowingMessage(string message)
        {
            // Ids start at 1 and go up by one per message.
            shownMessages[++lastId] = message;
            return lastId;
        }

        public static IEnumerator WaitAndHide(float delay, int messageId)
        {
            for (float t = 0f; t < delay; t += Time.unscaledDeltaTime)
            {
                yield return null;
            }
            shownMessages.Remove(messageId);
        }
    }
}
