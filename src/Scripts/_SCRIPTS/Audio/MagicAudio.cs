/*
 * Plays FMOD events through static calls, each of which goes through Play. Play drops empty names,
 * asks the scene's GameplaySoundParamsManager filters, places the instance on its target and
 * starts it. One-shots are released at once and never kept. StartEventOnTarget and
 * StartGlobalEvent can keep valid instances in one static list shared by all callers, and
 * StopEvent and RemoveAudioEvtInstance remove entries from it. Global parameters, VCAs and buses
 * are passed straight to FMOD's RuntimeManager.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

// Plays the game's FMOD events through FMOD and keeps those started to be stopped; global parameters, VCAs and buses are FMOD's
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

    /// <summary>
    /// Static, so one list serves the whole game. Only events started through StartEventOnTarget or
    /// StartGlobalEvent with addToList land here.
    /// </summary>
    private static readonly List<AudioEventInstance> startedEvents = new List<AudioEventInstance>();

    // Starts the event on its target (attached, or only at its position), unless the scene's sound filters keep it silent; a one-shot is released at once
    private static AudioEventInstance Play(string evt, Transform target, Rigidbody2D rb, bool onlySpawnAtPos, bool oneShot, string param = null, float value = 0f)
    {
        if (string.IsNullOrEmpty(evt))
        {
            // Nothing is created for an empty name. The returned instance holds a default handle,
            // which isValid reports false, so StartEventOnTarget doesn't list it.
            return new AudioEventInstance();
        }
        AudioEventInstance played = new AudioEventInstance { evtName = evt, fmodEvtInstance = RuntimeManager.CreateInstance(evt), target = target };
        if (!Filter(played))
        {
            // A filtered event is never started; it is released and still returned to the caller.
            played.fmodEvtInstance.release();
            return played;
        }
        // Placement happens before start so the event begins where the target is. onlySpawnAtPos
        // copies the target's place once; otherwise the instance is attached and follows the
        // target.
        if (target != null && onlySpawnAtPos)
        {
            played.fmodEvtInstance.set3DAttributes(RuntimeUtils.To3DAttributes(target, rb));
        }
        else if (target != null)
        {
            RuntimeManager.AttachInstanceToGameObject(played.fmodEvtInstance, target, rb);
        }
        if (!string.IsNullOrEmpty(param))
        {
            played.fmodEvtInstance.setParameterByName(param, value);
        }
        played.fmodEvtInstance.start();
        if (oneShot)
        {
            // A released instance is freed by FMOD once it stops, so a one-shot needs no stop
            // call.
            played.fmodEvtInstance.release();
        }
        return played;
    }

    // The GameplaySoundParamsManager's filters: an event plays when one of them passes it (or all of them, with "and")
    private static bool Filter(AudioEventInstance evt)
    {
        GameplaySoundParamsManager manager = GameplaySoundParamsManager.singleton;
        if (manager == null || manager.audioEventFilltersAll.Length == 0)
        {
            return true;
        }
        bool all = manager.filterType == GameplaySoundParamsManager.FilterType.and;
        foreach (AudioEventFilterAll filter in manager.audioEventFilltersAll)
        {
            // A filter whose answer differs from the mode decides. With "and", the first failing
            // filter returns false; otherwise the first passing one returns true. If no filter
            // decides, "and" gives true and the other mode gives false.
            if (filter.Filter(evt) != all)
            {
                return !all;
            }
        }
        return all;
    }

    public static EventInstance StartEventOnTarget(string evt, Transform target, Rigidbody2D rb = null, bool addToList = true, bool onlySpawnAtPos = false)
    {
        AudioEventInstance started = Play(evt, target, rb, onlySpawnAtPos, false);
        if (addToList && started.fmodEvtInstance.isValid())
        {
            // A position-only event keeps no target, so RemoveAudioEvtInstance with a root never
            // matches it. A call without a root still stops it by name.
            started.target = onlySpawnAtPos ? null : target;
            startedEvents.Add(started);
        }
        return started.fmodEvtInstance;
    }

    public static EventInstance StartGlobalEvent(string evt, bool addToList)
    {
        return StartEventOnTarget(evt, null, null, addToList);
    }

    public static EventInstance PlayOneshotAtPosition(string evt, Vector3 position, Rigidbody2D rb)
    {
        EventInstance instance = Play(evt, null, null, false, true).fmodEvtInstance;
        // The position is set after Play has already started the event. The rigidbody's velocity
        // is added when one is given.
        FMOD.ATTRIBUTES_3D attributes = position.To3DAttributes();
        if (rb)
        {
            attributes.velocity = ((Vector3)rb.velocity).ToFMODVector();
        }
        instance.set3DAttributes(attributes);
        return instance;
    }

    public static EventInstance SendEventOneShot(string evt, Transform target, string context = "")
    {
        return Play(evt, target, null, false, true).fmodEvtInstance;
    }

    public static EventInstance SendEventOneShot2D(string evt, Transform target, Rigidbody2D rb)
    {
        return Play(evt, target, rb, false, true).fmodEvtInstance;
    }

    public static EventInstance SendEventOneShotAndChangeParam(string evt, Transform target, string param, float value, bool onlySpawnAtPos, Rigidbody2D rb)
    {
        return Play(evt, target, rb, onlySpawnAtPos, true, param, value).fmodEvtInstance;
    }

    public static EventInstance SendGlobalEventOneShot(string evt)
    {
        return Play(evt, null, null, false, true).fmodEvtInstance;
    }

    public static EventInstance SendGlobalEventOneShotAndChangeParam(string evt, string param, float value)
    {
        return Play(evt, null, null, false, true, param, value).fmodEvtInstance;
    }

    public static void StopEvent(EventInstance instance, STOP_MODE mode, bool release)
    {
        instance.stop(mode);
        if (release)
        {
            instance.release();
        }
        // Removal matches by handle, so an instance that was never listed is just stopped.
        startedEvents.RemoveAll(e => e.fmodEvtInstance.handle == instance.handle);
    }

    // Stops the started events of that name, only those on the root's hierarchy when a root is given
    public static void RemoveAudioEvtInstance(string evt, Transform root)
    {
        // Walks backwards so that RemoveAt doesn't shift entries not yet visited.
        for (int i = startedEvents.Count - 1; i >= 0; i--)
        {
            AudioEventInstance started = startedEvents[i];
            // IsChildOf also holds for the root itself.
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
        RuntimeManager.StudioSystem.setParameterByName(param, value);
    }

    public static float GetGlobalParameterValue(string param)
    {
        RuntimeManager.StudioSystem.getParameterByName(param, out float value);
        return value;
    }

    public static void SetVCA(string vca, float volume)
    {
        RuntimeManager.GetVCA(vca).setVolume(volume);
    }

    public static void PauseBus(string bus)
    {
        RuntimeManager.GetBus(bus).setPaused(true);
    }

    public static void ResumeBus(string bus)
    {
        RuntimeManager.GetBus(bus).setPaused(false);
    }
}
