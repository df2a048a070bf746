//
// Interface for selectable elements.
// Like list view items or grid view items.
//
namespace UnityEngine.UI.Extensions
{
    public interface IBoxSelectable
    {
        bool selected { get; set; }
        bool preSelected { get; set; }
        /// <summary>
        /// Matches the transform property every Unity Component already has, so a MonoBehaviour
        /// satisfies it without extra code.
        /// </summary>
        Transform transform { get; }
    }
}
