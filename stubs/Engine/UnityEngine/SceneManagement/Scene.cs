/* Part of the Unity engine stand-in: a handle on a loaded scene, known by its name. */
using System.Linq;

namespace UnityEngine.SceneManagement {
    public struct Scene {
        readonly string _name;
        internal Scene(string name) { _name = name; }

        public string name => _name;
        public bool isLoaded => _name != null && SceneManager.IsLoaded(_name);
        public bool IsValid() => _name != null;
        /// <summary>
        /// Here this returns the matching objects even when the scene is not loaded, unlike Unity,
        /// which throws.
        /// </summary>
        public GameObject[] GetRootGameObjects() {
            string n = _name;
            return EngineLoop.objects.Where(g => !g.destroyed && g.transform.parentT == null && g.sceneName == n).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a._name == b._name;
        public static bool operator !=(Scene a, Scene b) => a._name != b._name;
        public override bool Equals(object o) => o is Scene s && s._name == _name;
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
    }
}
