/*
 * Keeps the FMOD event instances registered to one controller so they can all be paused or resumed
 * together. Stale entries are pruned before each registration and before each pause.
 */
using FMOD.Studio;
using System.Collections.Generic;

public class ControllerAudioEventHandler : MagicBehavior, IOnDisable
{
    List<EventInstance> audioInstances = new List<EventInstance>();

    public void RegisterAudioInstance(EventInstance instance)
    {
        CheckInvalidInstance();

        // Invalid instances are never stored, so registering a failed or default instance does
        // nothing.
        if (!instance.isValid()) return;
        audioInstances.Add(instance);
    }

    /// <summary>
    /// Removes every entry whose handle matches the reported event; decrementing i re-checks the
    /// slot that RemoveAt shifted down.
    /// </summary>
    private FMOD.RESULT InstanceChangeCallback(EVENT_CALLBACK_TYPE type, System.IntPtr _event, System.IntPtr parameters)
    {
        for (int i = 0; i < audioInstances.Count; i++)
        {
            if (audioInstances[i].handle == _event)
            {
                audioInstances.RemoveAt(i);
                i--;
            }
        }
        return FMOD.RESULT.OK;
    }

    private void CheckInvalidInstance()
    {
        for (int i = 0; i < audioInstances.Count; i++)
        {
            // Keeps only instances that are still valid and have a handle; everything else is
            // removed in place.
            if (audioInstances[i].isValid() && audioInstances[i].hasHandle())
                continue;
            audioInstances.RemoveAt(i);
            i--;
        }
    }

    public void SetPauseToControllerInstances(bool paused)
    {
        CheckInvalidInstance();

        for (int i = 0; i < audioInstances.Count; i++)
        {
            audioInstances[i].setPaused(paused);
        }
    }

    protected override void LinkAllDependencies()
    {
    }

    public void OnDisableBehavior()
    {
        // Forgets the instances without stopping or releasing them.
        audioInstances.Clear();
    }
}
