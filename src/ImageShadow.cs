/*
 * Creates a child "Shadow" image under this UI Image at Start and gives it the shadow material.
 * Every LateUpdate then copies the caster's sprite to it and places it at the caster's world
 * position plus an offset. The offset is built from offsetX and offsetY only once, in Start, so
 * changing them later has no effect.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Image))]
public class ImageShadow : MonoBehaviour
{
	[HideInInspector]
	public Vector2 offset;
	public float offsetX;
	public float offsetY;

	private Image imgCaster;
	private Image imgShadow;
	private RectTransform transCaster;
	private RectTransform transShadow;

	public Material ShadowMaterial;
	public int sortingOrderDifference;
	public bool updateSpriteOverTime = true;
	public bool updatePositionOverTime = true;	// for when the RectTransform is animated for example.
	
	
    private void Start () 
    {
		// Offset is fixed here from offsetX and offsetY. Later edits to offsetX and offsetY are
		// not picked up.
		offset = new Vector2(offsetX, offsetY);
		transCaster = GetComponent<RectTransform>();

		transShadow = new GameObject().AddComponent<RectTransform>();
		transShadow.parent = transCaster; // parent it to the gameobject we do not want to put this in the root of the Canvas since this breaks overall the UI
		transShadow.gameObject.name = "Shadow";

		transShadow.localRotation = Quaternion.identity;
		Vector3 hierarchicScale = new Vector3(1f, 1f, 1f);

		// Walks from the new shadow up through every ancestor, folding each localScale into
		// hierarchicScale.
		for (Transform elem = transShadow.transform; elem != null; elem = elem.parent)
			hierarchicScale.Multiply(elem.localScale);
		transShadow.localScale =  hierarchicScale;
		
		imgCaster = GetComponent<Image>();		
		imgShadow = transShadow.gameObject.AddComponent<Image>();
		imgShadow.material = ShadowMaterial;
		imgShadow.color = Color.white;
				
		transShadow.SetAndStretchToParentSize();
		// Positioning comes after the stretch, so the offset is applied in world units on top of
		// the stretched rect.
		transShadow.position = new Vector2(transCaster.position.x + offset.x, transCaster.position.y + offset.y);
	}

    /// <summary>
    /// LateUpdate runs after Update-time animation, so the shadow follows a caster moved in the
    /// same frame.
    /// </summary>
    private void LateUpdate () 
    {
        if (updateSpriteOverTime)
            imgShadow.sprite = imgCaster.sprite;

		if (updatePositionOverTime)
			transShadow.position = new Vector2(transCaster.position.x + offset.x, transCaster.position.y + offset.y);
	}
}
