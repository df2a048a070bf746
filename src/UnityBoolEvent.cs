/*
 * Serializable UnityEvent carrying a bool, so inspector listeners can be stored.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class UnityBoolEvent : UnityEvent<bool>
{}
