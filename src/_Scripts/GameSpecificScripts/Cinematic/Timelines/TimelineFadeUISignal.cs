/*
 * Forwards timeline signals to the fade transition singleton. transitionIndex is -1 when the
 * signal passes none.
 */
using UnityEngine;
using Magic.UI;
/// <summary>
/// Triggers screen fades from timeline signals.
/// </summary>
public class TimelineFadeUISignal: MonoBehaviour
{
    public void DoFadeIn(int transitionIndex = -1)
    {
        FadeTransitionManager.singleton.DoFadeIn(transitionIndex);
    }

    public void DoFadeOut(int transitionIndex = -1)
    {
        FadeTransitionManager.singleton.DoFadeOut(transitionIndex);
    }

    /// <summary>
    /// duration is passed on unchanged as an int.
    /// </summary>
    public void DoFadeOutThenIn(int duration, int transitionIndex = -1)
    {
        FadeTransitionManager.singleton.DoFadeOutThenIn(duration, transitionIndex);
    }
}
