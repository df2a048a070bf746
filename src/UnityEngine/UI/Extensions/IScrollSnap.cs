/*
 * Internal contract for a paged scroll view: change or read the current page, toggle lerping, and
 * start a screen change.
 */
namespace UnityEngine.UI.Extensions
{
    internal interface IScrollSnap
    {
        void ChangePage(int page);

        void SetLerp(bool value);

        int CurrentPage();

        void StartScreenChange();
    }
}
