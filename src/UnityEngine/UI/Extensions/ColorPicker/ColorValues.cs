/*
 * Channels a color picker can edit: red, green, blue and alpha, plus hue, saturation and value.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
    public enum ColorValues
    {
        R,
        G,
        B,
        A,
        Hue,
        Saturation,
        Value
    }
}
