/*
 * A horizontal view of pages: the children of its content, one page wide each. ChangePage moves the
 * content to a page, gliding there frame by frame while lerping is on, or at once when it is off.
 */
namespace UnityEngine.UI.Extensions
{
    public class PagedScrollView : MonoBehaviour, IScrollSnap
    {
        /// <summary>
        /// Holds the pages, one child each.
        /// </summary>
        public Transform content;
        public float pageWidth = 1080f;
        public float lerpSpeed = 10f;

        private int currentPage;
        private bool lerp = true;
        private bool moving;

        /// <summary>
        /// The number of pages.
        /// </summary>
        public int _screens
        {
            get { return content.childCount; }
        }

        /// <summary>
        /// Moves to the page, clamped to the pages there are.
        /// </summary>
        public void ChangePage(int page)
        {
            currentPage = Mathf.Clamp(page, 0, _screens - 1);
            moving = true;
            if (!lerp) Move(1f);
        }

        public void SetLerp(bool value)
        {
            lerp = value;
        }

        public int CurrentPage()
        {
            return currentPage;
        }

        /// <summary>
        /// A drag begins: the view stops gliding until the next ChangePage.
        /// </summary>
        public void StartScreenChange()
        {
            moving = false;
        }

        private void Update()
        {
            if (moving) Move(Time.unscaledDeltaTime * lerpSpeed);
        }

        private void Move(float t)
        {
            // Within half a unit of the page, the content snaps onto it and stops.
            Vector3 position = content.localPosition;
            float target = -currentPage * pageWidth;
            position.x = Mathf.Abs(target - position.x) < 0.5f ? target : Mathf.Lerp(position.x, target, t);
            content.localPosition = position;
            moving = position.x != target;
        }
    }
}
