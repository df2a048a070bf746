/*
 * Loads a scene additively and merges its contents into the scene that was active when the load
 * began. It hands back the first root object's transform through an RSG promise. If that root
 * carries an ASceneController, its InitScene runs after the merge and before the promise resolves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using RSG;

namespace AlreNor.Tools.Unity {
    public abstract class ASceneController : MonoBehaviour {
        public static IPromise<Transform> LoadSceneAsync(string sceneName) {
            // Places the loaded root at the world origin.
            return LoadSceneAsync(sceneName, Vector3.zero);
        }

        public static IPromise<Transform> LoadSceneAsync(string sceneName, Vector3 position) {
            var promise = new Promise<Transform>();
            // Captured before loading, so the merge target is the scene that was active at call
            // time.
            Scene actualScene = SceneManager.GetActiveScene();
            SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive).completed += (response) => {
                Scene loadedScene = SceneManager.GetSceneByName(sceneName);
                GameObject[] rootObjects = loadedScene.GetRootGameObjects();
                // An empty scene resolves with null. It is not merged, so it stays loaded as its
                // own scene.
                if (rootObjects.Length == 0) {
                    promise.Resolve(null);
                    return;
                }
                GameObject go = rootObjects[0];
                Transform trans = go.transform;
                // Only the first root object is moved. Any other roots are merged at their
                // authored positions.
                trans.position = position;
                // After merging, the loaded scene's objects belong to actualScene and the loaded
                // scene itself is unloaded.
                SceneManager.MergeScenes(loadedScene, actualScene);
                var controller = go.GetComponent<ASceneController>();
                if (controller != null) {
                    // Runs after positioning and merging, so InitScene sees the object at its
                    // final place and in its final scene.
                    controller.InitScene();
                }
                promise.Resolve(trans);
            };

            return promise;
        }
        public abstract void InitScene();
    }
}
