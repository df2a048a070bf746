/* Part of the Unity engine stand-in: the base of the scripts. Its messages (Awake, Start, Update...)
 * are found by reflection and called by EngineLoop; it runs coroutines. */
using System.Collections;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool awakened, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (go == null || destroyed || !go.activeInHierarchy) {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopAll(this, routine);
        public void StopAllCoroutines() => Coroutine.StopAll(this, null);
    }
}
