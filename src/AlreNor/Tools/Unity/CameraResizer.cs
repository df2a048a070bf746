/*
 * Enlarges an orthographic camera when the screen is narrower than a design aspect ratio, so
 * content made for that ratio still fits across. It runs once in Awake and never shrinks the
 * camera.
 */
using UnityEngine;

namespace AlreNor.Tools.Unity {
    public class CameraResizer : MonoBehaviour {
        [SerializeField]
        private Vector2 Ratio;

        [SerializeField]
        private Camera cam;

        [SerializeField]
        private float Coefficient = 1.0f;

        void Awake() {
            float designRatio = Ratio.x / Ratio.y;
            float screenRatio = (float)Screen.width / (float)Screen.height;

            // With a 9:16 design (0.5625) on a 9:19.5 screen (about 0.4615), this gives about
            // 1.22, so the size grows. On a 3:4 screen it is 0.75, and nothing changes.
            var calculatedCoeff = designRatio / screenRatio;
            calculatedCoeff *= Coefficient;
            if (calculatedCoeff > 1) cam.orthographicSize *= calculatedCoeff;
        }
    }
}
