/*
 * Serializable UnityEvent carrying a double, so inspector listeners can be stored.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class UnityDoubleEvent : UnityEvent<double>
{}
