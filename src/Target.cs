/*
 * A point of a level that the player can hook. It holds the Rigidbody2D the rope's joint connects
 * to, and shows by two marks (child objects set in the scene) whether it is the closest target or
 * the hooked one. Marking changes its look only.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    /// <summary>
    /// The body the player's joint connects to; taken from this object when not set.
    /// </summary>
    public Rigidbody2D rb;
    public GameObject closestMark;
    public GameObject hookedMark;

    private void Awake()
    {
        if (rb == null) rb = GetComponent<Rigidbody2D>();
    }

    public void MarkAsClosest()
    {
        SetMarks(true, false);
    }

    public void MarkAsHooked()
    {
        SetMarks(false, true);
    }

    /// <summary>
    /// Back to the plain look; keepClosest leaves the closest mark shown.
    /// </summary>
    public void MarkNormal(bool keepClosest)
    {
        SetMarks(keepClosest, false);
    }

    private void SetMarks(bool closest, bool hooked)
    {
        if (closestMark != null) closestMark.SetActive(closest);
        if (hookedMark != null) hookedMark.SetActive(hooked);
    }
}
