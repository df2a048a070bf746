/* Stands in for Odin Inspector (Sirenix.OdinInspector): editor-only attributes that change nothing at
 * run time, and the serialized base classes, which behave as their Unity bases here. */
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public enum InfoMessageType { None, Info, Warning, Error }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public abstract class OdinAttribute : Attribute { }

    public class ButtonAttribute : OdinAttribute { }
    public class ReadOnlyAttribute : OdinAttribute { }
    public class ShowInInspectorAttribute : OdinAttribute { }

    public class BoxGroupAttribute : OdinAttribute { public BoxGroupAttribute(string group) { } }
    public class HorizontalGroupAttribute : OdinAttribute { public HorizontalGroupAttribute(string group) { } }
    public class PropertySpaceAttribute : OdinAttribute { public PropertySpaceAttribute(float spaceBefore) { } }
    public class CustomValueDrawerAttribute : OdinAttribute { public CustomValueDrawerAttribute(string methodName) { } }

    public class GUIColorAttribute : OdinAttribute
    {
        public GUIColorAttribute(float r, float g, float b, float a = 1f) { }
    }

    public class InfoBoxAttribute : OdinAttribute
    {
        public InfoBoxAttribute(string message, InfoMessageType infoMessageType, string visibleIfMemberName) { }
    }

    /// <summary>
    /// This is a plain MonoBehaviour here, while Odin's version also serializes fields Unity
    /// cannot, such as dictionaries, through its own serializer.
    /// </summary>
    public class SerializedMonoBehaviour : MonoBehaviour { }

    public class SerializedScriptableObject : ScriptableObject { }
}
