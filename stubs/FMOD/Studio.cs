// Stand-in for FMOD's Studio API (Firelight Technologies): event instances, buses and channel groups as plain state; nothing is heard.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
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

    public struct EventInstance
    {
        class State
        {
            public string path;
            public string busPath;
            public bool paused;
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
            return Do(s => s.playback = PLAYBACK_STATE.PLAYING);
        }

        public RESULT stop(STOP_MODE mode)
        {
            return Do(s => s.playback = PLAYBACK_STATE.STOPPED);
        }

        public RESULT release()
        {
            return live.Remove(handle) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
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
        internal string path;

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            group = new ChannelGroup(path);
            return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
