/*
 * Spawns a confirmation window from a prefab and sets its type and callback. Confirm runs the
 * callback, if there is one, and then destroys the window's GameObject.
 */
using System;
using UnityEngine;

namespace Magic.UI
{
    // A window asking the player to confirm before an action is done
    public class ConfirmWindow : MonoBehaviour
    {
        public enum ConfirmWindowType { YesNo, Ok }

        public ConfirmWindowType windowType;
        private Action onConfirm;

        public static ConfirmWindow InstantiateConfirmWindow(GameObject prefab, Transform parent, ConfirmWindowType type, Action onConfirm)
        {
            // The prefab must carry a ConfirmWindow component, because the fields are set on what
            // GetComponent returns.
            ConfirmWindow window = Instantiate(prefab, parent).GetComponent<ConfirmWindow>();
            window.windowType = type;
            window.onConfirm = onConfirm;
            return window;
        }

        public void Confirm()
        {
            onConfirm?.Invoke();
            Destroy(gameObject);
        }
    }
}
