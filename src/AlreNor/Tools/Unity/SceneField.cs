/*
 * Stores a scene name that can be used wherever a string is expected, for example with
 * ASceneController.LoadSceneAsync. It is serialized but hidden in the inspector.
 */
using UnityEngine;

namespace AlreNor.Tools.Unity {
    [System.Serializable]
    public class SceneField : ISerializationCallbackReceiver {

        [SerializeField]
        [HideInInspector]
        private string sceneName = string.Empty;

        /// <summary>
        /// Returns the stored name, which is empty by default. A null SceneField throws here.
        /// </summary>
        public static implicit operator string(SceneField sceneField) {
            return sceneField.sceneName;
        }

        /// <summary>
        /// Both serialization callbacks do nothing.
        /// </summary>
        public void OnBeforeSerialize() { }
        public void OnAfterDeserialize() { }
    }
}
