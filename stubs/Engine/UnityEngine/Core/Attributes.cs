/* Part of the Unity engine stand-in: the inspector and serialization attributes the scripts carry,
 * and the serialization callback interface. */
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class RangeAttribute : PropertyAttribute {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class SpaceAttribute : PropertyAttribute {
        public readonly float height;
        public SpaceAttribute() { height = 8f; }
        public SpaceAttribute(float height) { this.height = height; }
    }

    public sealed class TooltipAttribute : PropertyAttribute {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>Android Java object handle; never created off-device.</summary>
    public class AndroidJavaObject : IDisposable {
        /// <summary>
        /// Dispose does nothing here, while Unity's releases the underlying Java object reference.
        /// </summary>
        public void Dispose() { }
    }
}
