/*
 * Levels of tessellation detail for drawn shapes, ranging from none to a segment count per segment
 * or per line, with None as the default 0.
 */
namespace UnityEngine.UI.Extensions
{
    public enum ResolutionMode
    {
        /// <summary>
        /// Only render faces and lines. No detail tesselation used.
        /// </summary>
        None,
        /// <summary>
        /// Resolution specific to each line added or faces of the shape.
        /// </summary>
        PerSegment,
        /// <summary>
        /// Each line has a set number of segments drawn between the points. Good for waves.
        /// </summary>
        PerLine
    }
}
