using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// Plays the game's FMOD events and keeps those started on a target, the global parameters, VCA volumes and paused buses
public class MagicAudio : SingletonNoEdit<MagicAudio>
{
    public enum ControllerType { None, Player, Enemy, GPE }

    public class AudioEventInstance
    {
        public string evtName;
        public EventInstance fmodEvtInstance;
        public Transform target;
    }

    public bool canSendSoundAction = true;
    public bool canSendSoundSubBehavior = true;

    private static readonly List<AudioEventInstance> startedEvents = new List<AudioEventInstance>();
    private static readonly Dictionary<string, float> globalParameters = new Dictionary<string, float>();
    private static readonly Dictionary<string, float> vcaVolumes = new Dictionary<string, float>();
    private static readonly HashSet<string> pausedBuses = new HashSet<string>();

    private static EventInstance Play(string evt, string param = null, float value = 0f)
    {
        if (string.IsNullOrEmpty(evt))
        {
            return default;
        }
        EventInstance instance = RuntimeManager.CreateInstance(evt);
        if (!string.IsNullOrEmpty(param))
        {
            instance.setParameterByName(param, value);
        }
        instance.start();
        return instance;
    }

    public static EventInstance StartEventOnTarget(string evt, Transform target, Rigidbody2D rb = null, bool addToList = true, bool onlySpawnAtPos = false)
    {
        EventInstance instance = Play(evt);
        if (addToList && instance.isValid())
        {
            startedEvents.Add(new AudioEventInstance { evtName = evt, fmodEvtInstance = instance, target = onlySpawnAtPos ? null : target });
        }
        return instance;
    }

    public static EventInstance StartGlobalEvent(string evt, bool addToList)
    {
        return StartEventOnTarget(evt, null, null, addToList);
    }

    public static EventInstance PlayOneshotAtPosition(string evt, Vector3 position, Rigidbody2D rb)
    {
        return Play(evt);
    }

    public static EventInstance SendEventOneShot(string evt, Transform target, string context = "")
    {
        return Play(evt);
    }

    public static EventInstance SendEventOneShot2D(string evt, Transform target, Rigidbody2D rb)
    {
        return Play(evt);
    }

    public static EventInstance SendEventOneShotAndChangeParam(string evt, Transform target, string param, float value, bool onlySpawnAtPos, Rigidbody2D rb)
    {
        return Play(evt, param, value);
    }

    public static EventInstance SendGlobalEventOneShot(string evt)
    {
        return Play(evt);
    }

    public static EventInstance SendGlobalEventOneShotAndChangeParam(string evt, string param, float value)
    {
        return Play(evt, param, value);
    }

    public static void StopEvent(EventInstance instance, STOP_MODE mode, bool release)
    {
        instance.stop(mode);
        if (release)
        {
            instance.release();
        }
        startedEvents.RemoveAll(e => e.fmodEvtInstance.handle == instance.handle);
    }

    // Stops the started events of that name, only those on the root's hierarchy when a root is given
    public static void RemoveAudioEvtInstance(string evt, Transform root)
    {
        for (int i = startedEvents.Count - 1; i >= 0; i--)
        {
            AudioEventInstance started = startedEvents[i];
            if (started.evtName != evt || (root != null && (started.target == null || !started.target.IsChildOf(root))))
            {
                continue;
            }
            started.fmodEvtInstance.stop(STOP_MODE.ALLOWFADEOUT);
            started.fmodEvtInstance.release();
            startedEvents.RemoveAt(i);
        }
    }

    public static void SetGlobalParameterValue(string param, float value)
    {
        globalParameters[param] = value;
    }

    public static float GetGlobalParameterValue(string param)
    {
        return globalParameters.TryGetValue(param, out float value) ? value : 0f;
    }

    public static void SetVCA(string vca, float volume)
    {
        vcaVolumes[vca] = volume;
    }

    public static void PauseBus(string bus)
    {
        pausedBuses.Add(bus);
    }

    public static void ResumeBus(string bus)
    {
        pausedBuses.Remove(bus);
    }
}
