/*
 * Camera image effect for a shock wave. It starts at Origin, and its ring width and distortion
 * force are set in the inspector. Each rendered frame, the fields are copied into a material made
 * in Awake and the image is blitted through it.
 */
using UnityEngine;

namespace Graphic {
    public class ShockWave : MonoBehaviour {
        [SerializeField]
        private Shader shader;

        [SerializeField]
        [Range(0, 1)]
        public float Progress;

        public Vector2 Origin;

        private Material material;

        [Range(0,1)]
        public float WaveWidth = 0.1f;

        [Range(0.01f,0.04f)]
        public float Force = 0.1f;

        void Awake() {
            material = new Material(shader);
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest) {
            // Progress is read every frame, so animating it from 0 to 1 plays the wave.
            material.SetFloat("_Progress", Progress);
            material.SetFloat("_Width", WaveWidth);
            material.SetFloat("_Force", Force);
            // The Vector2 is widened to a Vector4 with zero z and w.
            material.SetVector("_Origin", Origin);
            Graphics.Blit(src, dest, material);
        }
    }
}
