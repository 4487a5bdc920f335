// Stand-in for the Spine runtime's skeleton, bones and animation state (Esoteric Software); nothing is animated or drawn.
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;

        internal void Set(int index, T item)
        {
            if (index >= Items.Length)
            {
                System.Array.Resize(ref Items, index + 1);
            }
            Items[index] = item;
            if (index >= Count)
            {
                Count = index + 1;
            }
        }
    }

    // Bones keep a local offset from their parent, a rotation and a scale.
    public class Bone
    {
        internal Bone(string name, Bone parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; }
        public Bone Parent { get; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        internal float X;
        internal float Y;

        /// <summary>
        /// This stub only adds the parents' offsets, so WorldX, WorldY and LocalToWorld ignore
        /// rotation and scale, while Spine applies the parent's full transform: a child at X 5
        /// under a parent at X 10 turned 90° gets WorldX 15 here but 10 in Spine.
        /// </summary>
        public float WorldX => (Parent == null ? 0f : Parent.WorldX) + X;
        public float WorldY => (Parent == null ? 0f : Parent.WorldY) + Y;
        public float WorldRotationX => (Parent == null ? 0f : Parent.WorldRotationX) + Rotation;

        public void LocalToWorld(float localX, float localY, out float worldX, out float worldY)
        {
            worldX = WorldX + localX;
            worldY = WorldY + localY;
        }
    }

    public class Skeleton
    {
        readonly List<Bone> bones = new List<Bone>();

        // Builds the skeleton that a Spine export holds; outside Spine's names.
        public Bone AddBone(string name, Bone parent = null)
        {
            var bone = new Bone(name, parent);
            bones.Add(bone);
            return bone;
        }

        public Bone FindBone(string boneName)
        {
            return bones.Find(b => b.Name == boneName);
        }
    }

    public class EventData
    {
        public readonly string name;

        public EventData(string name)
        {
            this.name = name;
        }
    }

    public class Event
    {
        public readonly EventData data;

        public Event(EventData data)
        {
            this.data = data;
        }
    }

    public class TrackEntry
    {
        internal TrackEntry(int trackIndex, string animationName, bool loop)
        {
            TrackIndex = trackIndex;
            AnimationName = animationName;
            Loop = loop;
        }

        public int TrackIndex { get; }
        public string AnimationName { get; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
    }

    public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

    public class AnimationState
    {
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        public event TrackEntryEventDelegate Event;

        /// <summary>
        /// Any name is accepted here; Spine's SetAnimation looks the name up in the skeleton data
        /// and throws if it is missing.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(trackIndex, animationName, loop);
            Tracks.Set(trackIndex, entry);
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < Tracks.Count)
            {
                Tracks.Items[trackIndex] = null;
            }
        }

        // What a playing animation's keyed event does; outside Spine's names.
        public void FireEvent(int trackIndex, string eventName)
        {
            var entry = trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
            Event?.Invoke(entry, new Spine.Event(new EventData(eventName)));
        }
    }
}
