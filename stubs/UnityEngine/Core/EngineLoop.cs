// Stand-in for the Unity player loop: the frame loop the host drives, Unity messages by reflection, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// All these values move only when Tick runs, by the delta the host passes in, unlike
        /// Unity, which follows the real clock.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Advances by each Tick's unscaled delta rather than by wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class EngineLoop
    {
        internal const int PhaseOutside = 0, PhaseFixed = 1, PhaseUpdate = 2, PhaseCoroutines = 3, PhaseLate = 4, PhaseEndOfFrame = 5;

        internal class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float at, repeat;
        }

        internal static int s_phase;
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>Raised at the start of each Tick (other stand-ins deliver queued callbacks here).</summary>
        public static event Action FrameStarted;

        /// <summary>Raised by Reset (other stand-ins clear their static state here).</summary>
        public static event Action Resetting;

        /// <summary>Set by Application.Quit; the host stops running frames.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Scene names by build index, for SceneManager.LoadScene(int) (the host fills it).</summary>
        public static readonly List<string> ScenesInBuild = new List<string>();

        /// <summary>What a scene holds, by scene name (the host or a test fills it): run when the scene loads, after the old
        /// scene's objects are gone and before sceneLoaded, as Unity wakes a scene's objects first. Cleared by Reset.</summary>
        public static readonly Dictionary<string, Action> SceneContents = new Dictionary<string, Action>();

        /// <summary>True while a Tick runs.</summary>
        public static bool InTick { get { return s_phase != PhaseOutside; } }

        public static void RunFrames(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++)
                Tick(deltaTime);
        }

        public static bool RunUntil(Func<bool> done, int maxFrames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                    return true;
                Tick(deltaTime);
            }
            return done();
        }

        public static void Tick(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            s_phase = PhaseFixed;
            try
            {
                Guard(FrameStarted);
                SceneManagement.SceneManager.ProcessLoads();
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                    if (!mb.m_started && mb.m_awoken && Runs(mb))
                    {
                        mb.m_started = true;
                        if (Call(mb, "Start", null) is IEnumerator e && Runs(mb))
                            mb.StartCoroutine(e);
                    }
                float dt = Time.deltaTime;
                // FixedUpdate runs exactly once per Tick, with deltaTime set to fixedDeltaTime,
                // even when timeScale is 0, unlike Unity, which runs it zero or more times a frame
                // from accumulated scaled time.
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                Time.deltaTime = dt;
                RunCoroutines(PhaseFixed);
                s_phase = PhaseUpdate;
                Each("Update");
                s_phase = PhaseCoroutines;
                RunInvokes();
                RunCoroutines(PhaseCoroutines);
                s_phase = PhaseLate;
                Each("LateUpdate");
                s_phase = PhaseEndOfFrame;
                RunCoroutines(PhaseEndOfFrame);
                RunDestroys();
            }
            finally
            {
                s_phase = PhaseOutside;
            }
        }

        /// <summary>The program ends: destroys every object and clears scenes, time, coroutines, PlayerPrefs in memory (the next start
        /// reads them from their file) and input; raises Resetting.</summary>
        public static void Reset()
        {
            // the scene unloads first (OnDisable, OnDestroy), so scripts drop their static event handlers as at a scene change
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && !go.m_isAsset && go.transform.m_parent == null)
                    DestroyNow(go);
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = 0f;
            Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            QuitRequested = false;
            s_phase = PhaseOutside;
            SceneManagement.SceneManager.ResetScenes();
            SceneContents.Clear();
            Resources.ResetCache();
            PlayerPrefs.ResetMemory();
            Input.ResetState();
            Guard(Resetting);
        }

        static void Guard(Action a)
        {
            if (a == null)
                return;
            foreach (Action h in a.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- registry ----
        internal static void Register(GameObject go) { s_objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && !go.m_isAsset)
                    yield return go;
        }

        internal static Component CreateComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour mb)
                s_behaviours.Add(mb);
            return c;
        }

        static bool Runs(MonoBehaviour mb) { return !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy; }

        // ---- activation ----
        internal static void OnAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.m_gameObject.activeInHierarchy)
                Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy)
                return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.m_enabled && !mb.m_onEnabled && Runs(mb))
            {
                mb.m_onEnabled = true;
                Call(mb, "OnEnable", null);
            }
        }

        static List<MonoBehaviour> Behaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            var stack = new Stack<Transform>();
            stack.Push(go.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                foreach (Component c in t.m_gameObject.m_components)
                    if (c is MonoBehaviour mb)
                        list.Add(mb);
                for (int i = t.m_children.Count - 1; i >= 0; i--)
                    stack.Push(t.m_children[i]);
            }
            return list;
        }

        internal static void Activate(GameObject go)
        {
            if (go.activeInHierarchy)
                foreach (MonoBehaviour mb in Behaviours(go))
                    Wake(mb);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour mb in Behaviours(go))
            {
                if (mb.m_gameObject.activeInHierarchy)
                    continue;
                StopRoutines(mb);
                Disable(mb);
            }
        }

        internal static void Enable(MonoBehaviour mb) { Wake(mb); }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_onEnabled)
                return;
            mb.m_onEnabled = false;
            Call(mb, "OnDisable", null);
        }

        static void StopRoutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in s_coroutines)
                if (ReferenceEquals(c.m_owner, mb))
                    c.m_done = true;
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj, float at) { s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

        static void RunDestroys()
        {
            var due = new List<Object>();
            s_destroyQueue.RemoveAll(p =>
            {
                if (p.Value > Time.time)
                    return false;
                due.Add(p.Key);
                return true;
            });
            foreach (Object o in due)
                DestroyNow(o);
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            s_objects.RemoveAll(go => go.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.m_activeSelf = false;
                    Deactivate(go);
                }
                go.transform.m_parent?.m_children.RemoveAll(x => ReferenceEquals(x, go.transform));
                go.transform.m_parent = null;
                DestroyTree(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopRoutines(mb);
                    Disable(mb);
                    Finish(mb);
                }
                c.m_destroyed = true;
                c.m_gameObject?.m_components.RemoveAll(x => ReferenceEquals(x, c));
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_children.ToArray())
                DestroyTree(child.m_gameObject);
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb)
                    Finish(mb);
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
        }

        static void Finish(MonoBehaviour mb)
        {
            StopRoutines(mb);
            s_invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
            if (mb.m_awoken && !mb.m_destroyed)
                Call(mb, "OnDestroy", null);
            mb.m_destroyed = true;
        }

        // ---- per-frame work ----
        static void Each(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb.m_started && Runs(mb))
                    Call(mb, message, null);
        }

        static void RunCoroutines(int phase)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done)
                    continue;
                if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy)
                {
                    c.m_done = true;
                    continue;
                }
                if (c.Ready(phase))
                    c.Step();
            }
            if (phase == PhaseEndOfFrame)
                s_coroutines.RemoveAll(c => c.m_done);
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in s_invokes.ToArray())
            {
                if (i.at > Time.time || !s_invokes.Contains(i))
                    continue;
                if (i.owner.m_destroyed)
                {
                    s_invokes.Remove(i);
                    continue;
                }
                if (i.repeat >= 0f)
                    i.at += Math.Max(i.repeat, 0.0001f);
                else
                    s_invokes.Remove(i);
                Invoke(i.owner, i.method, null, false, out bool found);
                if (!found)
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---- messages by reflection ----
        static MethodInfo[] Methods(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo[] found))
                return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(m);
            return s_methods[(type, name)] = list.ToArray();
        }

        // Calls a Unity message with no arguments; exceptions are logged.
        internal static object Call(Object target, string name, object arg)
        {
            return Invoke(target, name, arg, false, out _);
        }

        internal static void SendTo(Object target, string name) { Call(target, name, null); }

        // Calls the method `name` taking no argument when arg is null, else the one given; lenient (SendMessage) also tries the other form.
        // found=false when there is none.
        internal static object Invoke(Object target, string name, object arg, bool lenient, out bool found)
        {
            MethodInfo[] methods = Methods(target.GetType(), name);
            found = false;
            for (int pass = 0; pass < (lenient ? 2 : 1) && !found; pass++)
                foreach (MethodInfo m in methods)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if ((ps.Length == 0) != ((arg == null) == (pass == 0)))
                        continue;
                    object[] args = null;
                    if (ps.Length == 1)
                    {
                        Type pt = ps[0].ParameterType;
                        if (arg == null ? pt.IsValueType : !pt.IsInstanceOfType(arg) && !(pt.IsPrimitive && arg is IConvertible && arg.GetType().IsPrimitive))
                            continue;
                        args = new[] { arg == null || pt.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, pt) };
                    }
                    found = true;
                    try
                    {
                        return m.Invoke(target, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, target);
                        return null;
                    }
                }
            return null;
        }

        internal static void SendMessage(IEnumerable<GameObject> objects, string name, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (GameObject go in objects)
            {
                if (go.m_destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour && !c.m_destroyed)
                    {
                        Invoke(c, name, value, true, out bool found);
                        any |= found;
                    }
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // Sends a message to every active, enabled behaviour (used for application-wide callbacks).
        internal static void SendToAll(string name, object arg = null)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (Runs(mb))
                    Call(mb, name, arg);
        }
    }
}
