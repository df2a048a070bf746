using UnityEngine;

/// <summary>
/// Camera image effect driven by Progress around a Center point. The screen size in pixels is sent
/// along with it every frame.
/// </summary>
public class Inverter : MonoBehaviour {
    [SerializeField]
    private Shader shader;

    [SerializeField]
    [Range(0,1)]
    public float Progress;

    public Vector2 Center;
    private Material material;

    void Awake() {
        material = new Material(shader);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest) {
        material.SetFloat("_Progress", Progress);
        // Refreshed each frame, so a resized window or rotated screen is picked up right away.
        material.SetFloat("_screenW", Screen.width);
        material.SetFloat("_screenH", Screen.height);
        // The center goes to the shader as two separate floats, not as one vector.
        material.SetFloat("_centerX", Center.x);
        material.SetFloat("_centerY", Center.y);
        Graphics.Blit(src, dest, material);
    }
}
