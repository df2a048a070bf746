/*
 * Serializable holder for a scene name that converts implicitly to string, so it can be passed
 * wherever a scene name is expected. Both serialization callbacks do nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class SceneField : ISerializationCallbackReceiver
{
    [UnityEngine.SerializeField, HideInInspector] string sceneName = string.Empty;

    public static implicit operator string(SceneField sceneField) => sceneField.sceneName;

    public void OnBeforeSerialize()
    {
    	
    }

    public void OnAfterDeserialize()
    {
    	
    }
}
