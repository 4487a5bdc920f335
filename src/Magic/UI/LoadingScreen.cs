/*
 * Shows one loading screen by index or hides them all, and tracks this in IsShown. The last
 * instance to wake becomes the static singleton. OverrideNextLoading makes the next Show keep
 * every screen off. Hide clears that flag and then fades the screen in when doTransitionFade is
 * set.
 */
using System;
using UnityEngine;

namespace Magic.UI
{
    // The screen shown while scenes load; one of several screens by index
    public class LoadingScreen : MonoBehaviour
    {
        [Serializable]
        public class ChangeLoadingScreenParam
        {
        }

        public static LoadingScreen singleton { get; private set; }

        public GameObject[] screens = new GameObject[0];
        public bool doTransitionFade = true;

        public bool IsShown { get; private set; }
        private bool overrideNextLoading;

        private void Awake()
        {
            singleton = this;
        }

        public void OverrideNextLoading()
        {
            overrideNextLoading = true;
        }

        public void Show(int screenIndex)
        {
            IsShown = true;
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i])
                {
                    // Every other screen is turned off, so an index out of range leaves no screen
                    // shown.
                    screens[i].SetActive(i == screenIndex && !overrideNextLoading);
                }
            }
        }

        public void Hide()
        {
            IsShown = false;
            overrideNextLoading = false;
            foreach (GameObject screen in screens)
            {
                if (screen)
                {
                    screen.SetActive(false);
                }
            }
            if (doTransitionFade)
            {
                FadeTransitionManager.singleton.DoFadeIn();
            }
        }
    }
}
