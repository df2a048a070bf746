/* Part of the Unity engine stand-in: scenes are builders registered by the host (EngineLoop.RegisterScene).
 * Loading a scene destroys what is not kept with DontDestroyOnLoad (Single mode) and runs its builder;
 * Awake/OnEnable of what the builder makes run once it returns, as after a real scene load. */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        static readonly List<KeyValuePair<string, Action>> registered = new List<KeyValuePair<string, Action>>();
        static readonly List<string> loaded = new List<string>();
        static readonly List<(string name, Action build, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, Action, LoadSceneMode, AsyncOperation)>();
        static string active = "";
        static string building;

        internal static string CurrentSceneForNewObjects => building ?? active;
        internal static bool IsLoaded(string name) => name == DontDestroyScene || loaded.Contains(name);

        public static Scene GetActiveScene() => new Scene(active);
        /// <summary>
        /// Only an exact loaded name matches here. Unity's GetSceneByName also accepts the scene's
        /// path as listed in Build Settings.
        /// </summary>
        public static Scene GetSceneByName(string name) => loaded.Contains(name) ? new Scene(name) : default;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The build index here is the position in registration order, not in Build Settings.
        /// Register removes a name before adding it again, so registering a scene a second time
        /// moves it to the last index.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= registered.Count) { Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded."); return; }
            LoadScene(registered[sceneBuildIndex].Key);
        }
        /// <summary>
        /// Loads at once in this stub: old scene objects are destroyed and the builder runs before
        /// this returns. Unity defers LoadScene until the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            if (!Lookup(sceneName, out var build)) return;
            DoLoad(sceneName, build, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        /// <summary>The scene is loaded at the start of the next frame; then the operation completes.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            if (!Lookup(sceneName, out var build)) return null;
            var op = new AsyncOperation();
            pending.Add((sceneName, build, mode, op));
            return op;
        }

        /// <summary>Moves every root object of source into destination and unloads source.</summary>
        public static void MergeScenes(Scene sourceScene, Scene destinationScene) {
            foreach (var g in sourceScene.GetRootGameObjects()) g.sceneName = destinationScene.name;
            loaded.Remove(sourceScene.name);
        }

        #region Driver
        internal static void Register(string name, Action build) {
            registered.RemoveAll(p => p.Key == name);
            registered.Add(new KeyValuePair<string, Action>(name, build));
        }

        static bool Lookup(string name, out Action build) {
            build = registered.FirstOrDefault(p => p.Key == name).Value;
            if (registered.Any(p => p.Key == name)) return true;
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered (EngineLoop.RegisterScene).");
            return false;
        }

        static void DoLoad(string name, Action build, LoadSceneMode mode) {
            if (mode == LoadSceneMode.Single) {
                foreach (var g in EngineLoop.objects.ToArray())
                    if (!g.destroyed && g.transform.parentT == null && g.sceneName != DontDestroyScene) EngineLoop.DestroyNow(g);
                loaded.Clear();
                active = name;
            }
            if (!loaded.Contains(name)) loaded.Add(name);
            var before = new HashSet<GameObject>(EngineLoop.objects);
            string prev = building;
            building = name;
            EngineLoop.suspend++;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineLoop.suspend--; building = prev; }
            if (EngineLoop.suspend > 0) return;
            foreach (var g in EngineLoop.objects.Where(g => !before.Contains(g)).ToArray())
                if (!g.destroyed) foreach (var c in g.components.ToArray()) if (c is MonoBehaviour b) EngineLoop.Refresh(b);
        }

        internal static void ProcessPending() {
            var list = pending.ToArray();
            pending.Clear();
            foreach (var p in list) {
                DoLoad(p.name, p.build, p.mode);
                p.op.Complete();
            }
        }

        internal static void ResetScenes() {
            loaded.Clear();
            pending.Clear();
            active = "";
            building = null;
        }
        #endregion
    }
}
