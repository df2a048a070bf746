/*
 * Marks the finish sprite of a level: the player finds the finish line through this component and
 * reads its SpriteRenderer.
 */
using UnityEngine;

public class FinishScript : MonoBehaviour
{
}
