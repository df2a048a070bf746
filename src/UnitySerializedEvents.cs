/*
 * Declares concrete, serializable subclasses of UnityEvent for single Vector3, Vector4, GameObject
 * and MonoBehaviour values, and for lists of common value and object types. Each class only fixes
 * the argument type and adds no members. The [System.Serializable] closed subclass is what a
 * component field can hold, so the Inspector can show its listeners and store them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


[System.Serializable]
public class UnityVector3Event : UnityEvent<Vector3> { }


[System.Serializable]
public class UnityVector4Event : UnityEvent<Vector4> { }


[System.Serializable]
public class UnityGameObjectEvent : UnityEvent<GameObject> { }


[System.Serializable]
public class UnityMonoBehaviourEvent : UnityEvent<MonoBehaviour> { }


/// <summary>
/// List events hand listeners the same List instance the invoker passed, so a listener that changes
/// the list changes it for the invoker too.
/// </summary>
[System.Serializable]
public class UnityListBoolEvent : UnityEvent<List<bool>> { }


[System.Serializable]
public class UnityListIntEvent : UnityEvent<List<int>> { }


[System.Serializable]
public class UnityListFloatEvent : UnityEvent<List<float>> { }


[System.Serializable]
public class UnityListDoubleEvent : UnityEvent<List<double>> { }


[System.Serializable]
public class UnityListVector2Event : UnityEvent<List<Vector2>> { }


[System.Serializable]
public class UnityListVector3Event : UnityEvent<List<Vector3>> { }


[System.Serializable]
public class UnityListVector4Event : UnityEvent<List<Vector4>> { }


[System.Serializable]
public class UnityListGameObjectEvent : UnityEvent<List<GameObject>> { }


[System.Serializable]
public class UnityListMonoBehaviourEvent : UnityEvent<List<MonoBehaviour>> { }
