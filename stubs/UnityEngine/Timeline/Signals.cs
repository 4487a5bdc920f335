// Stand-in for Unity Timeline's timeline asset and signals (Unity package, not rebuilt): its tracks, and signal tracks whose emitters notify the receiver bound to their track when the director's time reaches them; it lasts until its last marker.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalEmitter : ScriptableObject, INotification
    {
        public double time { get; set; }
        public SignalAsset asset { get; set; }
    }

    public class SignalTrack : TrackAsset
    {
        internal readonly List<SignalEmitter> markers = new List<SignalEmitter>();

        public T CreateMarker<T>(double time) where T : SignalEmitter
        {
            T marker = CreateInstance<T>();
            marker.time = time;
            markers.Add(marker);
            return marker;
        }
    }

    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        readonly List<KeyValuePair<SignalAsset, UnityEvent>> reactions = new List<KeyValuePair<SignalAsset, UnityEvent>>();

        public void AddReaction(SignalAsset asset, UnityEvent reaction) => reactions.Add(new KeyValuePair<SignalAsset, UnityEvent>(asset, reaction));

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            foreach (KeyValuePair<SignalAsset, UnityEvent> reaction in reactions)
            {
                if (notification is SignalEmitter emitter && reaction.Key == emitter.asset)
                {
                    reaction.Value.Invoke();
                }
            }
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public T CreateTrack<T>(string trackName) where T : TrackAsset
        {
            T track = CreateInstance<T>();
            track.name = trackName;
            tracks.Add(track);
            return track;
        }

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (TrackAsset track in tracks)
                {
                    if (track is SignalTrack signals)
                    {
                        signals.markers.ForEach(marker => end = System.Math.Max(end, marker.time));
                    }
                }
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in tracks)
                {
                    foreach (PlayableBinding output in track.outputs)
                    {
                        yield return output;
                    }
                }
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return ScriptPlayable<TimelinePlayable>.Create(graph, new TimelinePlayable { tracks = tracks });
        }

        // Sends each marker once, on the frame the director's time reaches it
        internal class TimelinePlayable : PlayableBehaviour
        {
            public List<TrackAsset> tracks;
            readonly HashSet<SignalEmitter> sent = new HashSet<SignalEmitter>();

            public override void ProcessFrame(Playable playable, FrameData info, object playerData)
            {
                PlayableDirector director = (PlayableDirector)playable.GetGraph().GetResolver();
                foreach (TrackAsset track in tracks)
                {
                    if (track is SignalTrack signals && director.GetGenericBinding(track) is INotificationReceiver receiver)
                    {
                        foreach (SignalEmitter marker in signals.markers)
                        {
                            // A marker the director's time is already past on the first frame is
                            // sent then too. Because sent is never cleared, rewinding or looping
                            // does not send a marker again, whereas Unity sends it again when the
                            // playhead crosses it once more, unless the emitter is set to emit
                            // once.
                            if (marker.time <= director.time && sent.Add(marker))
                            {
                                receiver.OnNotify(playable, marker, null);
                            }
                        }
                    }
                }
            }
        }
    }
}
