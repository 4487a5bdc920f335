/*
 * ModuleName falls back to the GameObject's name when moduleName is empty. Displaying always
 * activates the object. Hiding with a fade animator and instant set to false only sets the
 * animator's Display bool and leaves the object active. Otherwise hiding deactivates the object at
 * once.
 */
using UnityEngine;

namespace Magic.UI
{
    // A part of the interface shown and hidden as one, found by its name through the UIModuleManager
    public class UIModule : MonoBehaviour
    {
        public string moduleName;
        public Animator fadeAnimator;

        public bool IsDisplay { get; protected set; }

        public string ModuleName => string.IsNullOrEmpty(moduleName) ? name : moduleName;

        public virtual void DisplayUI(bool instant = true)
        {
            IsDisplay = true;
            gameObject.SetActive(true);
            if (fadeAnimator)
            {
                fadeAnimator.SetBool("Display", true);
            }
        }

        public virtual void HideUI(bool instant = true)
        {
            IsDisplay = false;
            if (fadeAnimator && !instant)
            {
                fadeAnimator.SetBool("Display", false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
