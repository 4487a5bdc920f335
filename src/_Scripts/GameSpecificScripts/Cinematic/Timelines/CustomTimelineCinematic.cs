/*
 * Plays a set of PlayableDirectors together from time zero and reports the end of the cinematic
 * once enough stopped events arrive. The count starts at the array length. A natural end raises
 * cutsceneFinished. Stop sets directorsStop and unsubscribes, so it raises no event. HideUI and
 * DisplayUI are empty hooks for subclasses.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using Magic.Helpers;

/// <summary>
/// A cinematic to display on top of gameplay.
/// </summary>
public class CustomTimelineCinematic : MonoBehaviour, CinematicManager.ICustomCine
{
    public event CinematicManager.EndOfCutScene cutsceneFinished;

    public PlayableDirector[] playableDirectors;
    public bool hideUI = true;
    private int activeDirector;
    private bool directorsStop;

    public void Play()
    {
        directorsStop = false;

        for (int i = 0; i < playableDirectors.Length; i++)
        {
            if (playableDirectors[i] == null) continue;

            playableDirectors[i].time = 0;

            try
            {
                playableDirectors[i].Play();
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }

            // Removing before adding keeps a replay from subscribing the handler twice.
            playableDirectors[i].stopped -= CineStop;
            playableDirectors[i].stopped += CineStop;
        }

        // With three directors, the third stopped event ends the cinematic.
        activeDirector = playableDirectors.Length;

        if (hideUI)
        {
            HideUI();
        }
    }

    void CineStop(PlayableDirector director)
    {
        // Floored at zero so extra stopped events cannot push the count negative.
        activeDirector = Mathf.Max(0, activeDirector - 1);

        if (activeDirector <= 0)
        {
            if (hideUI)
            {
                DisplayUI();
            }

            CinematicManager.EffectiveEndCine();

            // directorsStop is set before stopping, so any CineStop that runs during Stop skips
            // the event.
            if (!directorsStop)
            {
                if (cutsceneFinished != null)
                {
                    cutsceneFinished(this);
                }
            }
        }
    }

    public void Stop()
    {
        directorsStop = true;
        for (int i = 0; i < playableDirectors.Length; i++)
        {
            if (playableDirectors[i] == null) continue;

            try
            {
                playableDirectors[i].Stop();
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }

            playableDirectors[i].stopped -= CineStop;

        }

        if (hideUI)
        {
            DisplayUI();
        }
    }

    virtual protected void HideUI()
    {

    }

    virtual protected void DisplayUI()
    {

    }
}
