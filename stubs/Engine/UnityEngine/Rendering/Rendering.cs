/* Stands in for Unity's rendering components (Camera, renderers, particle system, text mesh,
 * Canvas) as data holders. Nothing is drawn; the Camera maps screen and world points with the
 * plain orthographic formula around its position. */
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static Camera main_;

        /// <summary>The one set, else the first enabled Camera in the scene.</summary>
        public static Camera main
        {
            get
            {
                if (main_ == null || !On(main_)) main_ = null;
                if (main_ == null) foreach (var c in FindObjectsOfType<Camera>()) if (On(c)) { main_ = c; break; }
                return main_;
            }
            set { main_ = value; }
        }

        private static bool On(Camera c) => c.enabled && c.gameObject.activeInHierarchy;

        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;

        private float? aspect_;
        /// <summary>Width over height of the screen unless set.</summary>
        public float aspect
        {
            get => aspect_ ?? (Screen.height > 0 ? Screen.width / (float)Screen.height : 1f);
            set => aspect_ = value;
        }

        private float UnitsPerPixel => Screen.height > 0 ? 2f * orthographicSize / Screen.height : 0f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float u = UnitsPerPixel;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * u, p.y + (position.y - Screen.height / 2f) * u, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float u = UnitsPerPixel;
            if (u == 0f) return new Vector3(Screen.width / 2f, Screen.height / 2f, position.z - p.z);
            return new Vector3((position.x - p.x) / u + Screen.width / 2f, (position.y - p.y) / u + Screen.height / 2f, position.z - p.z);
        }
    }

    public class Renderer : Component
    {
        private Material material_;
        /// <summary>The renderer's own material, made on first use.</summary>
        public Material material { get => material_ ?? (material_ = new Material((Shader)null)); set => material_ = value; }
        /// <summary>Whether a camera sees it; nothing is drawn, so true unless the host sets it.</summary>
        public bool isVisible { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        /// <summary>Playback position in seconds.</summary>
        public float time { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        /// <summary>Layout is not computed here, so this does nothing.</summary>
        public static void ForceUpdateCanvases() { }
    }
}
