// Stand-in for Unity's player loop (Unity engine, not rebuilt): the one entry, outside Unity's names, that the example and the tests step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        const float DefaultFrameTime = 1f / 60f;
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<(Object target, double at)> pendingDestroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static float FrameTime { get; set; } = DefaultFrameTime;

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void Step()
        {
            Time.frameCount++;
            // Every frame lasts exactly FrameTime, scaled by timeScale for game time. In Unity,
            // the delta is the measured length of the frame.
            Time.unscaledDelta = FrameTime;
            Time.unscaledTimeValue += FrameTime;
            Time.frameDelta = FrameTime * Time.timeScale;
            Time.frameTime += Time.frameDelta;
            Time.inFixedStep = true;
            try
            {
                // Every fixed step the frame owes runs here with no limit like Unity's
                // Time.maximumDeltaTime. A large FrameTime or timeScale therefore runs that many
                // FixedUpdate and physics steps inside one frame.
                while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.frameTime + 1e-6)
                {
                    Time.fixedTimeValue += Time.fixedDeltaTime;
                    RunStarts();
                    Broadcast("FixedUpdate");
                    Physics2D.Simulate(Time.fixedDeltaTime);
                    ResumeCoroutines(0);
                    ProcessDestroys();
                }
            }
            finally
            {
                Time.inFixedStep = false;
            }
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            ResumeCoroutines(1);
            foreach (Playables.PlayableDirector director in Object.FindObjectsOfType<Playables.PlayableDirector>())
            {
                director.Evaluate();
            }
            Broadcast("LateUpdate");
            ResumeCoroutines(2);
            ProcessDestroys();
            if (SceneManager.pendingScene != null)
            {
                string scene = SceneManager.pendingScene;
                SceneManager.pendingScene = null;
                foreach (GameObject go in gameObjects.ToArray())
                {
                    if (!go.destroyed && go.transform.parent == null)
                    {
                        DestroyNow(go);
                    }
                }
                SceneManager.activeSceneName = scene;
            }
            gameObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        public static void Reset()
        {
            // The scene is unloaded from its last made object back to its first: its managers go last
            GameObject[] all = gameObjects.ToArray();
            System.Array.Reverse(all);
            foreach (GameObject go in all)
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            Time.ResetState();
            Object.lastId = 0;
            FrameTime = DefaultFrameTime;
            SceneManager.pendingScene = null;
            SceneManager.activeSceneName = SceneManager.DefaultScene;
            Physics2D.ResetState();
        }

        static void RunStarts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (CallMagic(mb, "Start") is IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    CallMagic(mb, method);
                }
            }
        }

        static void RunInvokes()
        {
            var due = invokes.FindAll(i => i.at <= Time.timeAsDouble);
            invokes.RemoveAll(i => i.at <= Time.timeAsDouble);
            foreach (var (target, method, _) in due)
            {
                if (!target.destroyed)
                {
                    CallMagic(target, method);
                }
            }
        }

        static void ResumeCoroutines(int phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed)
                {
                    c.done = true;
                }
                else if (!c.done && c.IsReady(phase))
                {
                    c.Advance();
                }
            }
        }

        static void ProcessDestroys()
        {
            var due = pendingDestroys.FindAll(p => p.at <= Time.timeAsDouble);
            pendingDestroys.RemoveAll(p => p.at <= Time.timeAsDouble);
            foreach (var (target, _) in due)
            {
                if (!target.destroyed)
                {
                    DestroyNow(target);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner) && match(c))
                {
                    c.done = true;
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time) => invokes.Add((target, method, Time.timeAsDouble + time));

        internal static void ScheduleDestroy(Object target, float delay) => pendingDestroys.Add((target, Time.timeAsDouble + delay));

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
        }

        internal static void Register(ScriptableObject so)
        {
            scriptableObjects.Add(so);
            CallMagic(so, "Awake");
            CallMagic(so, "OnEnable");
        }

        internal static void Wake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
            {
                mb.awoken = true;
                CallMagic(mb, "Awake");
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    CallMagic(mb, "OnEnable");
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (!mb.awoken)
                    {
                        Wake(mb);
                    }
                    else if (mb.enabled)
                    {
                        CallMagic(mb, "OnEnable");
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    if (mb.enabled)
                    {
                        CallMagic(mb, "OnDisable");
                    }
                    StopCoroutines(mb, _ => true);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                    {
                        Deactivate(go);
                    }
                    DestroyTree(go);
                    go.transform.AttachTo(null);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (mb.enabled && c.gameObject.activeInHierarchy)
                        {
                            CallMagic(mb, "OnDisable");
                        }
                        CallMagic(mb, "OnDestroy");
                        StopCoroutines(mb, _ => true);
                    }
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                case ScriptableObject so:
                    CallMagic(so, "OnDisable");
                    CallMagic(so, "OnDestroy");
                    so.destroyed = true;
                    scriptableObjects.Remove(so);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    CallMagic(mb, "OnDestroy");
                    StopCoroutines(mb, _ => true);
                }
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go.destroyed = true;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool first)
        {
            var found = new List<Object>();
            foreach (GameObject go in gameObjects)
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
                if (first && found.Count > 0)
                {
                    return found;
                }
            }
            found.AddRange(scriptableObjects.FindAll(type.IsInstanceOfType));
            return found;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Members))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static object CallMagic(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            return m == null ? null : Call(target, m, m.GetParameters().Length == 0 ? null : new object[1]);
        }

        internal static object Call(Object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
