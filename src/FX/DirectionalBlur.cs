/*
 * Blurs the camera image along directions set by a screen-space center point. The blur amount
 * comes from Progress and is scaled by screen density. ExecuteInEditMode makes it also run in the
 * editor.
 */
using System;
using UnityEngine;

namespace FX {
    [ExecuteInEditMode]
    public class DirectionalBlur : MonoBehaviour {
        [SerializeField]
        private float smoothTime;

        [Range(0,1)]
        public float Progress;
        [SerializeField]
        private float blurStrength;

        [SerializeField]
        public Vector2 ScreenSpaceCenter;

        [SerializeField]
        private Shader shader;
        float actualProgress;
        float progressVelocity;

        Material material;
        /// <summary>
        /// Screen.dpi is 0 when the platform cannot report it, so the fixed default is used
        /// instead.
        /// </summary>
        private static float Dpi {
            get {
                return Screen.dpi <= 0 ? DefaultDpi : Screen.dpi;
            }
        }
        const int DefaultDpi = 458;
        void Awake() {
            // Without a supported shader, the component turns itself off, so OnRenderImage is
            // never reached with a null material.
            if (!shader.isSupported) {
                enabled = false;
                Debug.LogError("Shader not supported");
                return;
            }

            material = new Material(shader);
            // Set only once here, while _Progress reads the current Dpi every frame.
            material.SetFloat("_ScreenDensity", Dpi);
        }

        void OnRenderImage(RenderTexture input, RenderTexture output) {
            // Eases actualProgress toward Progress over roughly smoothTime seconds, with the
            // velocity kept between frames.
            actualProgress = Mathf.SmoothDamp(actualProgress, Progress, ref progressVelocity, smoothTime);


            material.SetVector("_Center", ScreenSpaceCenter);
            // Converts the eased 0–1 progress into a screen-density-scaled amount. For example, an
            // eased progress of 0.5, blurStrength 0.01 and 458 dpi give 2.29.
            material.SetFloat("_Progress", actualProgress * blurStrength * Dpi);

            Graphics.Blit(input, output, material);
        }

        void OnDestroy() {
            // Immediate, as edit mode allows no deferred Destroy.
            DestroyImmediate(material);
        }
    }
}
