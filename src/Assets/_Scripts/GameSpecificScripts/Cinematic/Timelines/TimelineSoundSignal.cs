/*
 * Plays a one-shot FMOD event attached to this transform, chosen by name from a serialized table,
 * when a timeline signal calls PlayEvent.
 */
using UnityEngine;

/// <summary>
/// Plays named sound events on timeline signals.
/// </summary>
public class TimelineSoundSignal : MonoBehaviour
{
    [System.Serializable]
    public class SoundEvent
    {
        public string name;
        [FMODUnity.EventRef]
        public string fmodEvent;
    }

    public SoundEvent[] soundEvents;

    public void PlayEvent(string soundName)
    {
        // Linear search where the first matching name wins; an unknown name plays nothing.
        for (int i = 0; i < soundEvents.Length; i++)
        {
            if (soundEvents[i].name == soundName)
            {
                MagicAudio.SendEventOneShot(soundEvents[i].fmodEvent, transform);
                return;
            }
        }
    }
}
