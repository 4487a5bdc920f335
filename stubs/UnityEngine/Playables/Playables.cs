// Stand-in for UnityEngine.Playables (Unity engine, not rebuilt): a director keeps its asset, bindings, play state and time; while it plays, the player loop advances its time and evaluates the playables its asset created, as clips spanning the play, until the end of its asset where its wrap mode holds or stops it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    public interface IPlayable
    {
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public interface IExposedPropertyTable
    {
    }

    public enum DirectorWrapMode
    {
        Hold,
        None
    }

    public interface INotification
    {
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    internal class PlayableNode
    {
        public PlayableGraph graph;
        public double speed = 1d;
        public PlayableBehaviour behaviour;
        public bool playing;
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal PlayableNode node;

        public PlayableGraph GetGraph() => node?.graph ?? default;
        public void SetSpeed(double value) => node.speed = value;
        public bool Equals(Playable other) => node == other.node;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        Playable playable;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, new T(), inputCount);

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // The template object itself becomes the playable's behaviour in this stub. Unity
            // instead clones the template, so later changes to the template do not reach the
            // created playable there.
            T behaviour = template ?? new T();
            var node = new PlayableNode { graph = graph, behaviour = behaviour as PlayableBehaviour };
            graph.Add(node);
            var result = new ScriptPlayable<T> { playable = new Playable { node = node } };
            behaviour.OnPlayableCreate(result.playable);
            return result;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable) => playable.playable;
    }

    internal class GraphData
    {
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public IExposedPropertyTable resolver;
    }

    public struct PlayableGraph
    {
        internal GraphData data;

        internal static PlayableGraph Create(IExposedPropertyTable resolver) => new PlayableGraph { data = new GraphData { resolver = resolver } };

        internal void Add(PlayableNode node) => data?.nodes.Add(node);

        public bool IsValid() => data != null;
        public IExposedPropertyTable GetResolver() => data?.resolver;
        public Playable GetRootPlayable(int index) => new Playable { node = data.nodes[index] };
        /// <summary>
        /// Destroy here only empties the node list and leaves data set, so any copy of this graph
        /// still reports IsValid true. In Unity a destroyed graph is no longer valid.
        /// </summary>
        public void Destroy() => data?.nodes.Clear();
    }

    public struct FrameData
    {
        public float weight { get; set; }
    }

    public interface IPlayableBehaviour
    {
        void OnPlayableCreate(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    [Serializable]
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnPlayableCreate(Playable playable)
        {
        }

        public virtual void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public virtual void OnBehaviourPause(Playable playable, FrameData info)
        {
        }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration => 0d;

        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];

        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        PlayableGraph graph;

        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public PlayableGraph playableGraph => graph;
        public event Action<PlayableDirector> stopped;
        public double time { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;

        public void Play()
        {
            if (!graph.IsValid() && playableAsset != null)
            {
                graph = PlayableGraph.Create(this);
                graph.Add(new PlayableNode { graph = graph });
                playableAsset.CreatePlayable(graph, gameObject);
            }
            state = PlayState.Playing;
        }

        // The player loop's director update, after the scripts' Update: time goes on at the root's speed, each clip is played then processed.
        internal void Evaluate()
        {
            if (state != PlayState.Playing || !graph.IsValid() || !isActiveAndEnabled)
            {
                return;
            }
            time += Time.deltaTime * graph.data.nodes[0].speed;
            foreach (PlayableNode node in graph.data.nodes.ToArray())
            {
                if (node.behaviour != null && !node.playing)
                {
                    node.playing = true;
                    node.behaviour.OnBehaviourPlay(new Playable { node = node }, new FrameData { weight = 1f });
                }
                // This stub always passes null as playerData and 1 as the weight. In Unity,
                // playerData is the object bound to the track's output.
                node.behaviour?.ProcessFrame(new Playable { node = node }, new FrameData { weight = 1f }, null);
            }
            if (playableAsset.duration > 0d && time >= playableAsset.duration)
            {
                if (extrapolationMode == DirectorWrapMode.None)
                {
                    Stop();
                }
                else if (extrapolationMode == DirectorWrapMode.Hold)
                {
                    time = playableAsset.duration;
                }
            }
        }

        public void Stop()
        {
            bool wasValid = graph.IsValid();
            if (wasValid)
            {
                foreach (PlayableNode node in graph.data.nodes.ToArray())
                {
                    if (node.playing)
                    {
                        node.behaviour.OnBehaviourPause(new Playable { node = node }, default);
                    }
                }
            }
            graph.Destroy();
            graph = default;
            time = 0d;
            state = PlayState.Paused;
            if (wasValid)
            {
                stopped?.Invoke(this);
            }
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (!ReferenceEquals(key, null))
            {
                bindings[key] = value;
            }
        }

        /// <summary>
        /// GetGenericBinding is internal in this stub, while Unity's
        /// PlayableDirector.GetGenericBinding is public.
        /// </summary>
        internal Object GetGenericBinding(Object key) => !ReferenceEquals(key, null) && bindings.TryGetValue(key, out Object value) ? value : null;

    }
}
