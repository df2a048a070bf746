/* Part of the Unity engine stand-in: a data asset object not attached to a GameObject. */
using System;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static new ScriptableObject CreateInstance(Type type) {
            var o = (ScriptableObject)Object.CreateInstance(type);
            o.name = "";
            EngineLoop.Call(o, "Awake");
            EngineLoop.Call(o, "OnEnable");
            return o;
        }
    }
}
