/* Stands in for UnityEngine.EventSystems: the EventSystem the UI input goes through, pointer data
 * and raycast results. Nothing is drawn, so a UI raycast finds nothing unless the host puts
 * results in raycastResults. */
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component.</summary>
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem current_;

        /// <summary>The one set, else the first EventSystem in the scene.</summary>
        public static EventSystem current
        {
            get { if (current_ == null) current_ = FindObjectOfType<EventSystem>(); return current_; }
            set { current_ = value; }
        }

        public int pixelDragThreshold { get; set; } = 10;

        /// <summary>Driver: what RaycastAll returns (empty unless the host fills it).</summary>
        public List<RaycastResult> raycastResults { get; } = new List<RaycastResult>();

        public void RaycastAll(PointerEventData eventDataCurrent, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(this.raycastResults);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
