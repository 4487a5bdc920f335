// Stand-in for UnityEngine.Timeline (Unity package, not rebuilt): the track and clip types and attributes the game's timeline assets name.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = 31
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        /// <summary>
        /// The colour is dropped here; Unity keeps it to tint the track in the Timeline window.
        /// </summary>
        public TrackColorAttribute(float r, float g, float b)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type)
        {
        }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                yield return new PlayableBinding { streamName = name, sourceObject = this };
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => default;
    }
}
