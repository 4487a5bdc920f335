// Stand-in for UnityEngine's Animator and its types (Unity engine, not rebuilt): parameters and the state last played are kept, nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal int tag;
        internal float time;
        internal float len;
        internal bool looping;
        internal float spd;

        public int shortNameHash => hash;
        public float normalizedTime => time;
        public float length => len;
        public float speed => spd;
        public bool loop => looping;
        public bool IsName(string name) => Animator.StringToHash(name) == hash;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == this.tag;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip => m_Clip;
        public float weight => m_Weight;
    }

    public class AnimationEvent
    {
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
    }

    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            public string name;
            public AnimationClip clip;
            public int tag;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }

        internal readonly Dictionary<int, State> states = new Dictionary<int, State>();
        internal readonly List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        internal int defaultState;

        // Outside Unity's runtime names: what the controller asset would hold, declared in code.
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            declared.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        // The first state added is the layer's default state, as in Unity's editor.
        public void AddState(string name, AnimationClip clip = null, string tag = null)
        {
            defaultState = states.Count == 0 ? Animator.StringToHash(name) : defaultState;
            states[Animator.StringToHash(name)] = new State { name = name, clip = clip, tag = tag == null ? 0 : Animator.StringToHash(tag) };
        }

        public void AddStateMachineBehaviour(string state, StateMachineBehaviour behaviour) => states[Animator.StringToHash(state)].behaviours.Add(behaviour);

        internal virtual RuntimeAnimatorController Source => this;

        internal virtual AnimationClip Resolve(AnimationClip clip) => clip;

        public virtual AnimationClip[] animationClips
        {
            get
            {
                var clips = new List<AnimationClip>();
                foreach (State s in Source.states.Values)
                {
                    if (s.clip != null && !clips.Contains(s.clip))
                    {
                        clips.Add(s.clip);
                    }
                }
                return clips.ToArray();
            }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        internal override RuntimeAnimatorController Source => runtimeAnimatorController != null ? runtimeAnimatorController.Source : this;

        internal override AnimationClip Resolve(AnimationClip clip)
        {
            clip = runtimeAnimatorController != null ? runtimeAnimatorController.Resolve(clip) : clip;
            return clip != null && overrides.TryGetValue(clip, out AnimationClip o) && o != null ? o : clip;
        }

        public override AnimationClip[] animationClips => Array.ConvertAll(base.animationClips, Resolve);

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip c in base.animationClips)
            {
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, this.overrides.TryGetValue(c, out AnimationClip o) ? o : null));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var pair in overrides)
            {
                if (pair.Key != null)
                {
                    this.overrides[pair.Key] = pair.Value;
                }
            }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<string, int> hashes = new Dictionary<string, int>();

        class Layer
        {
            public int state;
            public float start;
            public float transitionEnd;
        }

        RuntimeAnimatorController controller;
        readonly Dictionary<int, AnimatorControllerParameter> parameterByHash = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly List<Layer> layers = new List<Layer> { new Layer() };

        public float speed { get; set; } = 1f;

        public bool isInitialized => controller != null;

        public static int StringToHash(string name)
        {
            name ??= "";
            lock (hashes)
            {
                if (!hashes.TryGetValue(name, out int h))
                {
                    uint x = 2166136261;
                    foreach (char c in name)
                    {
                        x = (x ^ c) * 16777619;
                    }
                    hashes[name] = h = (int)x;
                }
                return h;
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                parameterByHash.Clear();
                values.Clear();
                if (value != null)
                {
                    layers[0].state = value.Source.defaultState;
                    layers[0].start = Time.time;
                    foreach (AnimatorControllerParameter p in value.Source.declared)
                    {
                        parameterByHash[p.nameHash] = p;
                    }
                }
            }
        }

        public AnimatorControllerParameter[] parameters => new List<AnimatorControllerParameter>(parameterByHash.Values).ToArray();

        void Set(int id, object value, AnimatorControllerParameterType type)
        {
            // A parameter the controller doesn't declare is added under the name its hash came
            // from, or the hash in digits, and set, where Unity warns that it doesn't exist and
            // sets nothing. A declared one keeps its type and takes any value without Unity's
            // type-mismatch warning.
            if (!parameterByHash.ContainsKey(id))
            {
                string name = null;
                lock (hashes)
                {
                    foreach (var pair in hashes)
                    {
                        if (pair.Value == id)
                        {
                            name = pair.Key;
                        }
                    }
                }
                parameterByHash[id] = new AnimatorControllerParameter { name = name ?? id.ToString(), type = type };
            }
            values[id] = value;
        }

        T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value, AnimatorControllerParameterType.Bool);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value, AnimatorControllerParameterType.Float);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, value, AnimatorControllerParameterType.Int);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// The trigger stays true until ResetTrigger, since no transition here ever consumes it,
        /// where Unity clears it when a transition uses it.
        /// </summary>
        public void SetTrigger(int id) => Set(id, true, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Set(id, false, AnimatorControllerParameterType.Trigger);

        Layer GetLayer(int layer)
        {
            // Layers are created for any index asked for, where Unity reports an invalid layer
            // index beyond the controller's layers.
            layer = Mathf.Max(0, layer);
            while (layers.Count <= layer)
            {
                layers.Add(new Layer());
            }
            return layers[layer];
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Enter(stateNameHash, layer, normalizedTime, 0f);

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => CrossFade(StringToHash(stateName), normalizedTransitionDuration, layer, normalizedTimeOffset);

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Enter(stateHashName, layer, normalizedTimeOffset, normalizedTransitionDuration);

        void Enter(int state, int layerIndex, float normalizedTime, float transition)
        {
            Layer layer = GetLayer(layerIndex);
            layerIndex = Mathf.Max(0, layerIndex);
            bool changed = layer.state != state;
            if (changed)
            {
                // Exit and enter are called right away even for a CrossFade, where Unity calls
                // OnStateExit of the old state only when the transition ends.
                Notify(layerIndex, (b, info) => b.OnStateExit(this, info, layerIndex));
            }
            float length = GetCurrentAnimatorStateInfo(layerIndex).length;
            layer.state = state;
            if (changed || !float.IsNegativeInfinity(normalizedTime))
            {
                float t = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
                layer.start = Time.time - t * StateLength(state) / Mathf.Max(Mathf.Abs(speed), 1e-6f);
            }
            layer.transitionEnd = Time.time + transition * length;
            if (changed)
            {
                Notify(layerIndex, (b, info) => b.OnStateEnter(this, info, layerIndex));
            }
        }

        void Notify(int layer, Action<StateMachineBehaviour, AnimatorStateInfo> call)
        {
            RuntimeAnimatorController.State state = FindState(layers[layer].state);
            if (state == null)
            {
                return;
            }
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(layer);
            foreach (StateMachineBehaviour b in state.behaviours.ToArray())
            {
                call(b, info);
            }
        }

        RuntimeAnimatorController.State FindState(int hash) => controller != null && controller.Source.states.TryGetValue(hash, out var s) ? s : null;

        AnimationClip StateClip(int hash) => FindState(hash)?.clip is AnimationClip c ? controller.Resolve(c) : null;

        float StateLength(int hash) => StateClip(hash) is AnimationClip c && c.length > 0f ? c.length : 1f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer layer = GetLayer(layerIndex);
            float length = StateLength(layer.state);
            AnimationClip clip = StateClip(layer.state);
            // normalizedTime is the time since the state's start multiplied by the current speed,
            // so changing speed rescales time already played, where Unity applies a new speed only
            // from then on.
            return new AnimatorStateInfo
            {
                hash = layer.state,
                tag = FindState(layer.state)?.tag ?? 0,
                len = length,
                spd = speed,
                looping = clip != null && clip.isLooping,
                time = (Time.time - layer.start) * speed / length
            };
        }

        public bool IsInTransition(int layerIndex) => Time.time < GetLayer(layerIndex).transitionEnd;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = StateClip(GetLayer(layerIndex).state);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
        }

        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips)
        {
            clips.Clear();
            clips.AddRange(GetCurrentAnimatorClipInfo(layerIndex));
        }

        public void Update(float deltaTime)
        {
            // Only the clock moves: no transitions are checked and no behaviour's OnStateUpdate is
            // ever called, both of which Unity's Animator.Update does.
            foreach (Layer layer in layers)
            {
                layer.start -= deltaTime;
            }
        }

        public void Rebind()
        {
            layers.Clear();
            layers.Add(new Layer { start = Time.time });
            runtimeAnimatorController = controller;
        }
    }
}
