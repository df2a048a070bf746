/*
 * Serializable UnityEvent carrying a Vector2, so inspector listeners can be stored.
 */
using System;
using UnityEngine.Events;
using UnityEngine;

[Serializable]
public class UnityVector2Event : UnityEvent<Vector2>
{}
