/*
 * Serializable UnityEvent carrying a float, so inspector listeners can be stored.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class UnityFloatEvent : UnityEvent<float>
{ }
