/* Part of the Unity engine stand-in: the driver that plays the engine's part (not Unity API). It runs
 * frames (Start, FixedUpdate, Update, coroutines, LateUpdate, image effects, end of frame, destroys), delivers
 * messages found by reflection, and resets the whole world between tests. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class EngineLoop {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        internal static int suspend; // > 0 while a scene is built or a copy is made: Awake/OnEnable wait
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        /// <summary>Simulated seconds per frame (before Time.timeScale).</summary>
        public static float FrameTime { get; set; } = 1f / 60f;
        /// <summary>Receives every Debug.Log* line as well.</summary>
        public static Action<string> LogSink { get; set; }
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        #region Frames
        /// <summary>Runs one frame.</summary>
        public static void Step() {
            SceneManager.ProcessPending();
            var bs = Behaviours();
            foreach (var b in bs)
                if (IsLive(b) && !b.started) {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            if (Time.timeScale > 0f) {
                Time.inFixedUpdate = true;
                try {
                    while (Time.fixedD <= Time.timeD + 1e-9) {
                        foreach (var b in bs) if (IsLive(b) && b.started) Call(b, "FixedUpdate");
                        Time.fixedD += Time.fixedDeltaTime;
                    }
                } finally { Time.inFixedUpdate = false; }
            }
            foreach (var b in bs) if (IsLive(b) && b.started) Call(b, "Update");
            Coroutine.RunPhase(false);
            foreach (var b in bs) if (IsLive(b) && b.started) Call(b, "LateUpdate");
            foreach (var b in bs) if (IsLive(b) && b.started) RenderImage(b);
            Coroutine.RunPhase(true);
            for (int guard = 0; guard < 100; guard++) {
                var due = pendingDestroy.Where(p => p.time <= Time.time + 1e-4f).ToList();
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.time <= Time.time + 1e-4f);
                foreach (var p in due) DestroyNow(p.obj);
            }
            Input.EndFrame();
            Time.Advance();
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        /// <summary>Runs frames until condition holds (checked before each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000) {
            for (int i = 0; i < maxFrames; i++) {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Destroys every object now, clears scenes, coroutines and input, resets Time and Random.</summary>
        public static void Reset() {
            for (int i = 0; i < 10 && objects.Count > 0; i++)
                foreach (var g in objects.ToArray()) if (g.transform.parentT == null || g.transform.parentT.destroyed) DestroyNow(g);
            objects.Clear();
            pendingDestroy.Clear();
            Coroutine.all.Clear();
            suspend = 0;
            SceneManager.ResetScenes();
            Time.Reset();
            Input.Reset();
            Random.InitState(0);
            PlayerPrefs.Save();
            QuitRequested = false;
        }

        /// <summary>Registers the builder that SceneManager.LoadScene(name) calls.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        /// <summary>Calls method `message` (0 or 1 parameter) on every enabled MonoBehaviour of target.</summary>
        public static void Send(GameObject target, string message, object argument = null) {
            if (target == null) return;
            foreach (var b in target.components.ToArray().OfType<MonoBehaviour>())
                if (!b.destroyed && b.enabled) Call(b, message, argument);
        }
        #endregion

        #region Internals
        static readonly Dictionary<Type, MethodInfo> imageEffects = new Dictionary<Type, MethodInfo>();

        /// <summary>The end of a camera's render: an image effect on an enabled Camera gets OnRenderImage(the image, null = the screen).</summary>
        static void RenderImage(MonoBehaviour b) {
            var type = b.GetType();
            if (!imageEffects.TryGetValue(type, out var m))
                imageEffects[type] = m = type.GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
            var cam = m == null ? null : b.GetComponent<Camera>();
            if (cam == null || !cam.enabled) return;
            try { m.Invoke(b, new object[] { new RenderTexture(Screen.width, Screen.height, 24), null }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static List<MonoBehaviour> Behaviours() {
            var list = new List<MonoBehaviour>();
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.components) if (c is MonoBehaviour b && IsLive(b)) list.Add(b);
            return list;
        }

        static bool IsLive(MonoBehaviour b) => !b.destroyed && b.live && !b.disabled && b.go != null && !b.go.destroyed && b.go.activeInHierarchy;

        /// <summary>Calls a message by name (any visibility, inherited), preferring the overload with the
        /// matching arity; exceptions are logged as Unity does. Returns the method's result.</summary>
        internal static object Call(object target, string name, object arg = null) {
            var type = target.GetType();
            bool withArg = arg != null;
            if (!methods.TryGetValue((type, name, withArg), out var m)) {
                MethodInfo zero = null, one = null;
                for (var t = type; t != null && t != typeof(object) && (zero == null || one == null); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition) {
                            int n = mi.GetParameters().Length;
                            if (n == 0 && zero == null) zero = mi; else if (n == 1 && one == null) one = mi;
                        }
                methods[(type, name, withArg)] = m = withArg ? one ?? zero : zero ?? one;
            }
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable up to date with its active and enabled state.</summary>
        internal static void Refresh(MonoBehaviour b) {
            if (suspend > 0 || b.destroyed || b.go == null || b.go.destroyed) return;
            if (!b.awakened && b.go.activeInHierarchy) { b.awakened = true; Call(b, "Awake"); }
            bool should = !b.destroyed && !b.disabled && !b.go.destroyed && b.go.activeInHierarchy;
            if (should && !b.live) { b.live = true; Call(b, "OnEnable"); }
            else if (!should && b.live) { b.live = false; Call(b, "OnDisable"); }
        }

        /// <summary>Refresh for every behaviour of go and its children; deactivated ones lose their coroutines.</summary>
        internal static void RefreshTree(GameObject go) {
            if (suspend > 0 || go.destroyed) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b) {
                    Refresh(b);
                    if (!go.activeInHierarchy) Coroutine.StopAll(b, null);
                }
            foreach (var ch in go.transform.children.ToArray()) RefreshTree(ch.go);
        }

        static void Collect(GameObject g, List<GameObject> into) {
            into.Add(g);
            foreach (var ch in g.transform.children) Collect(ch.go, into);
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy (for awakened behaviours), children too.</summary>
        internal static void DestroyNow(Object o) {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            switch (o) {
                case GameObject g:
                    var all = new List<GameObject>();
                    Collect(g, all);
                    var bs = all.SelectMany(x => x.components.ToArray()).OfType<MonoBehaviour>().ToList();
                    foreach (var b in bs) if (b.live && !b.destroyed) { b.live = false; Call(b, "OnDisable"); }
                    foreach (var b in bs) if (b.awakened && !b.destroyed) Call(b, "OnDestroy");
                    foreach (var x in all) {
                        foreach (var c in x.components) { c.destroyed = true; if (c is MonoBehaviour b) Coroutine.StopAll(b, null); }
                        x.destroyed = true;
                    }
                    g.transform.parentT?.children.Remove(g.transform);
                    objects.RemoveAll(x => x.destroyed);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) {
                        if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                        if (mb.awakened) Call(mb, "OnDestroy");
                        Coroutine.StopAll(mb, null);
                    }
                    c.destroyed = true;
                    c.go?.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }
        #endregion
    }
}
