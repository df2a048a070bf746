/*
 * Full-screen image effect for a camera. Awake builds a material from the assigned shader. Each
 * rendered frame, the public fields are copied onto that material's properties and the camera
 * image is drawn through it with Graphics.Blit. Fields can therefore be animated at runtime and
 * take effect on the next frame.
 */
using UnityEngine;

namespace Graphic {
    public class Deform : MonoBehaviour {
        [SerializeField]
        private Shader shader;
        public float Gradient = 1f;
        public float Progress;
        public Vector2 Offset = Vector2.zero;
        public Vector2 Scale = Vector2.one;
        public float Force;
        public Texture2D Mask;

        private Material material;
        void Awake() {
            // Creates one material for the life of the component. OnRenderImage depends on it, so
            // the shader must be assigned before Awake runs.
            material = new Material(shader);
        }

        /// <summary>
        /// Unity calls this only for a component on a camera, after that camera has rendered.
        /// </summary>
        void OnRenderImage(RenderTexture src, RenderTexture dest) {
            Vector2 cameraPosition = GetComponent<Camera>().transform.position;

            material.SetFloat("_Gradient", Gradient);
            material.SetFloat("_Force", Force);
            material.SetFloat("_Progress", Progress);
            material.SetVector("_Offset", Offset);
            material.SetVector("_Scale", Scale);
            material.SetTexture("_DeformTexture", Mask);
            Graphics.Blit(src, dest, material);

        }
    }
}
