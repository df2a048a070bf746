/*
 * Keeps the top and bottom limits of the camera for the level being played and applies them to the
 * camera's numeric boundaries. The player and the end screen move the two values; a level load
 * applies them.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CameraBoundariesSetter : MonoBehaviour
{
    public float topBoundary = 10f;
    public float botBoundary = -10f;
    /// <summary>
    /// The camera's boundaries; taken from the camera on first use when not set.
    /// </summary>
    public ProCamera2DNumericBoundaries bounds;

    /// <summary>
    /// Writes topBoundary and botBoundary into the camera's boundaries.
    /// </summary>
    public void SetCameraBoundaries()
    {
        if (bounds == null) bounds = ProCamera2D.Instance.GetComponent<ProCamera2DNumericBoundaries>();
        bounds.TopBoundary = topBoundary;
        bounds.BottomBoundary = botBoundary;
    }
}
