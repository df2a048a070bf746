using UnityEngine;

/// <summary>
/// Camera image effect that blends the screen toward DissolveColor using a mask texture. The mask's
/// offset follows the camera's position times PerspectiveFactor, so it moves with the view. Each
/// frame, fields are copied to a material and blitted.
/// </summary>
public class Dissolve : MonoBehaviour {
    [SerializeField]
    private Shader shader;
    public float Gradient = 1f;
    public float Progress;
    public Vector2 Offset = Vector2.zero;
    public Vector2 Scale = Vector2.one;
    public Texture2D DissolveMask;
    public Color DissolveColor;

    public float PerspectiveFactor = 1f;
    Material material;
    void Awake() {
        material = new Material(shader);
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest) {
        Vector2 cameraPosition = GetComponent<Camera>().transform.position;
        // Overwrites any Offset set in the inspector every frame. Only the camera's x and y are
        // used; a camera at (4, 2) with factor 0.5 gives (2, 1).
        Offset = cameraPosition * PerspectiveFactor;
        material.SetFloat("_Gradient", Gradient);
        material.SetFloat("_Progress", Progress);
        material.SetVector("_Offset", Offset);
        material.SetVector("_Scale", Scale);
        material.SetTexture("_Mask", DissolveMask);
        // Every property is set before the blit, so changes to fields show up on the very next
        // frame.
        material.SetColor("_DissolveColor", DissolveColor);
        Graphics.Blit(src, dest, material);

    }
}
