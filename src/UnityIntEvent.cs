/*
 * Serializable UnityEvent carrying an int, so inspector listeners can be stored.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class UnityIntEvent : UnityEvent<int>
{ }
