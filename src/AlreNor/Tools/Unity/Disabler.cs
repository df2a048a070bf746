using UnityEngine;

namespace AlreNor.Tools.Unity {


    /// <summary>
    /// Destroys its GameObject on Awake unless showOnAndroid is set.
    /// </summary>
    public class Disabler : MonoBehaviour {

        public bool showOnIOS;

        public bool showOnAndroid;

        public bool showOnWebGL;

        public void Awake() {
            // Only showOnAndroid is read, on every platform. The iOS and WebGL flags are not used
            // in this code.
            perform(showOnAndroid);
        }

        private void perform(bool show) {
            if (!show) {
                Destroy(gameObject);
            }
        }
    }
}
