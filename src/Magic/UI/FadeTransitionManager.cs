/*
 * Fades a CanvasGroup's alpha toward 1 (out) or 0 (in) over fadeDuration seconds of unscaled time,
 * using coroutines. Every public call goes through StartFade, which first stops the running fade.
 * So only one fade started here runs at a time, and a new fade begins from whatever alpha the last
 * one left. A negative index picks defaultTransitionIndex.
 */
using System.Collections;
using UnityEngine;

namespace Magic.UI
{
    // Fades the screen to black (out) and back (in) through one of its transition canvas groups
    public class FadeTransitionManager : SingletonNoEdit<FadeTransitionManager>
    {
        public CanvasGroup[] transitions = new CanvasGroup[0];
        public int defaultTransitionIndex;
        public float fadeDuration = 0.5f;

        private Coroutine fading;

        public void DoFadeIn(int transitionIndex = -1)
        {
            StartFade(FadeTo(transitionIndex, 0f));
        }

        public void DoFadeOut(int transitionIndex = -1)
        {
            StartFade(FadeTo(transitionIndex, 1f));
        }

        public void DoFadeOutThenIn(float duration, int transitionIndex = -1)
        {
            StartFade(FadeOutThenIn(duration, transitionIndex));
        }

        private void StartFade(IEnumerator fade)
        {
            if (fading != null)
            {
                StopCoroutine(fading);
            }
            fading = StartCoroutine(fade);
        }

        private IEnumerator FadeOutThenIn(float duration, int transitionIndex)
        {
            yield return FadeTo(transitionIndex, 1f);
            // The hold between the two fades counts unscaled time, so it still passes while the
            // time scale is zero.
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                yield return null;
            }
            yield return FadeTo(transitionIndex, 0f);
        }

        private IEnumerator FadeTo(int transitionIndex, float alpha)
        {
            int index = transitionIndex < 0 ? defaultTransitionIndex : transitionIndex;
            // An index past the array or an empty slot ends the fade without changing anything.
            if (index >= transitions.Length || !transitions[index])
            {
                yield break;
            }
            CanvasGroup group = transitions[index];
            float from = group.alpha;
            // With fadeDuration 0.5 and a start alpha of 0, t = 0.25 gives alpha 0.5. A zero
            // duration skips the loop and sets the target at once.
            for (float t = 0f; t < fadeDuration; t += Time.unscaledDeltaTime)
            {
                group.alpha = Mathf.Lerp(from, alpha, t / fadeDuration);
                yield return null;
            }
            group.alpha = alpha;
        }
    }
}
