/* Part of the Unity engine stand-in: a Transform with the UI layout values, kept as plain data
 * (anchoredPosition is the local x/y; offsets are derived from position, size and pivot). */
namespace UnityEngine {
    public sealed class RectTransform : Transform {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 offsetMin {
            get => anchoredPosition - sizeDelta * pivot;
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += d * (Vector2.one - pivot); }
        }
        public Vector2 offsetMax {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * pivot; }
        }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
