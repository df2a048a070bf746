/*
 * Each time the object is enabled, scales it from 0 up to 1 over appearDuration seconds.
 */
using UnityEngine;

public class HaloAppearManager : MonoBehaviour
{
    public float appearDuration = 0.3f;

    private void OnEnable()
    {
        transform.SetScale(0f);
        0f.CountTo(1f, appearDuration, val => transform.SetScale(val));
    }
}
