// Stand-in for UnityEngine's ParticleSystem and the modules the game uses (Unity engine, not rebuilt): it keeps its settings and whether it plays, no particle is simulated.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public AnimationCurve curveMax;

            public MinMaxCurve(float constant)
            {
                this = default;
                constantMin = constantMax = constant;
                mode = ParticleSystemCurveMode.Constant;
            }

            public float constant
            {
                get => constantMax;
                set => constantMax = value;
            }

            public AnimationCurve curve
            {
                get => curveMax;
                set => curveMax = value;
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool loop
            {
                get => system.looping;
                set => system.looping = value;
            }

            public float duration
            {
                get => system.duration;
                set => system.duration = value;
            }

            public MinMaxCurve startLifetime
            {
                get => system.startLifetime;
                set => system.startLifetime = value;
            }

            public MinMaxCurve startDelay
            {
                get => system.startDelay;
                set => system.startDelay = value;
            }

            public MinMaxCurve startRotation
            {
                get => system.startRotation;
                set => system.startRotation = value;
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }
        }

        bool looping = true;
        float duration = 5f;
        bool emissionEnabled = true;
        MinMaxCurve startLifetime = new MinMaxCurve(5f);
        MinMaxCurve startRotation;
        MinMaxCurve startDelay;
        /// <summary>
        /// A new system starts stopped and stays so until Play is called. In Unity, playOnAwake
        /// defaults to true.
        /// </summary>
        bool playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => playing;
        public bool isStopped => !playing;

        ParticleSystem[] Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        /// <summary>
        /// Play only sets the flag, and loop and duration are stored but never read. A non-looping
        /// system stays playing until Stop, whereas Unity's stops by itself after its duration and
        /// its particles' lifetime.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Targets(withChildren))
            {
                p.playing = true;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem p in Targets(withChildren))
            {
                p.playing = false;
            }
        }
    }
}
