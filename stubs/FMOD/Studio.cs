// Stand-in for FMOD's Studio API (Firelight Technologies): event instances, buses and channel groups as plain state; nothing is heard.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
    }

    // A channel group is named by its path: "bus:/MASTER/sfx" has the name "sfx" and the parent "bus:/MASTER".
    public struct ChannelGroup
    {
        internal string path;

        internal ChannelGroup(string path)
        {
            this.path = path;
        }

        public RESULT getName(out string name, int namelen)
        {
            if (path == null)
            {
                name = null;
                return RESULT.ERR_INVALID_HANDLE;
            }
            name = path.Substring(path.LastIndexOf('/') + 1);
            if (name.Length > namelen)
            {
                name = name.Substring(0, namelen);
            }
            return RESULT.OK;
        }

        public RESULT getParentGroup(out ChannelGroup group)
        {
            string parent = null;
            int cut = path == null || path.EndsWith("/") ? -1 : path.LastIndexOf('/');
            if (cut > 0)
            {
                parent = path.Substring(0, path[cut - 1] == ':' ? cut + 1 : cut);
            }
            group = new ChannelGroup(parent);
            return parent == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATED = 0x1,
        DESTROYED = 0x2,
        STARTING = 0x4,
        STARTED = 0x8,
        STOPPED = 0x20
    }

    public struct EventDescription
    {
        internal string path;
    }

    // The studio system's global parameters
    public struct System
    {
        /// <summary>
        /// One table serves every System value, even a default one, and both calls return OK, where
        /// FMOD returns an error for an invalid system handle.
        /// </summary>
        static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            // Any name is stored here, where FMOD rejects a name that has no global parameter in
            // the loaded banks.
            parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            // A name never set gives 0 and OK here, where FMOD returns an error for a parameter it
            // doesn't know.
            parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        internal string path;

        public RESULT setVolume(float volume)
        {
            volumes[path] = volume;
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        class State
        {
            public string path;
            public string busPath;
            public bool paused;
            public bool released;
            public ATTRIBUTES_3D attributes;
            public Func<ATTRIBUTES_3D, ATTRIBUTES_3D> follow;
            public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        static readonly Dictionary<IntPtr, State> live = new Dictionary<IntPtr, State>();
        static long lastHandle;

        public IntPtr handle;

        internal static EventInstance Create(string path, string busPath)
        {
            var instance = new EventInstance { handle = new IntPtr(++lastHandle) };
            live[instance.handle] = new State { path = path, busPath = busPath };
            return instance;
        }

        State state => live.TryGetValue(handle, out var s) ? s : null;

        internal static EventInstance[] Live(string path)
        {
            var found = new List<EventInstance>();
            foreach (var pair in live)
            {
                if (pair.Value.path == path)
                {
                    found.Add(new EventInstance { handle = pair.Key });
                }
            }
            return found.ToArray();
        }

        // What FMOD for Unity sets each frame on an instance attached to an object
        internal void Follow(Func<ATTRIBUTES_3D, ATTRIBUTES_3D> attributes)
        {
            Do(s => s.follow = attributes);
        }

        public bool hasHandle()
        {
            return handle != IntPtr.Zero;
        }

        public bool isValid()
        {
            return state != null;
        }

        public RESULT start()
        {
            // The instance is PLAYING at once, where FMOD reports STARTING until the system's next
            // update.
            return Do(s => s.playback = PLAYBACK_STATE.PLAYING);
        }

        // A released instance is destroyed once it has stopped
        public RESULT stop(STOP_MODE mode)
        {
            // The mode is ignored and the state goes straight to STOPPED, where FMOD's
            // ALLOWFADEOUT passes through STOPPING while the fade plays out.
            var result = Do(s => s.playback = PLAYBACK_STATE.STOPPED);
            if (state != null && state.released)
            {
                live.Remove(handle);
            }
            return result;
        }

        public RESULT release()
        {
            var result = Do(s => s.released = true);
            if (state != null && state.playback == PLAYBACK_STATE.STOPPED)
            {
                // The handle is dropped at once, where FMOD destroys a released, stopped instance
                // in its next system update.
                live.Remove(handle);
            }
            return result;
        }

        // Read back by the tests: the game only sets it
        internal RESULT getPaused(out bool paused)
        {
            var s = state;
            paused = s != null && s.paused;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            return Do(s => s.attributes = attributes);
        }

        // Read back by the tests: the game only sets it
        internal RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            var s = state;
            if (s != null && s.follow != null)
            {
                s.attributes = s.follow(s.attributes);
            }
            attributes = s == null ? default : s.attributes;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        // Read back by the tests: the game only sets it
        internal RESULT getParameterByName(string name, out float value)
        {
            var s = state;
            value = 0f;
            s?.parameters.TryGetValue(name, out value);
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            return Do(s => s.paused = paused);
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return Do(s => s.parameters[name] = value);
        }

        // The event's own group, whose parent is the bus it plays on.
        public RESULT getChannelGroup(out ChannelGroup group)
        {
            var s = state;
            group = new ChannelGroup(s == null ? null : s.busPath.TrimEnd('/') + "/" + s.path.Substring(s.path.LastIndexOf('/') + 1));
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            var s = state;
            description = new EventDescription { path = s?.path };
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        RESULT Do(Action<State> change)
        {
            var s = state;
            if (s == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            change(s);
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        static readonly HashSet<string> paused = new HashSet<string>();
        internal string path;

        public RESULT setPaused(bool pause)
        {
            if (pause)
            {
                paused.Add(path);
            }
            else
            {
                paused.Remove(path);
            }
            return RESULT.OK;
        }

        // Read back by the tests: the game only sets it
        internal RESULT getPaused(out bool pause)
        {
            pause = paused.Contains(path);
            return RESULT.OK;
        }

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            group = new ChannelGroup(path);
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
