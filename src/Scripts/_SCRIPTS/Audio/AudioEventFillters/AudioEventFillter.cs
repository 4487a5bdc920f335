using static MagicAudio;
using Sirenix.Serialization;

/// <summary>
/// Base for filters that decide whether an audio event instance may play. type holds an FMOD event
/// path picked in the inspector.
/// </summary>
public abstract class AudioEventFillter
{
    [OdinSerialize, FMODUnity.EventRef] private string type = "";

    /// <summary>
    /// Return true is event should be played.
    /// </summary>
    public abstract bool Filter(AudioEventInstance eventInstance);
}
