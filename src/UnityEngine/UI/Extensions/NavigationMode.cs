/*
 * Two navigation modes, with Auto as the default 0 value.
 */
namespace UnityEngine.UI.Extensions
{
    public enum NavigationMode
    {
        Auto,
        Manual
    }
}
