namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Direction of the corners to gradient.
    /// </summary>
    public enum GradientDir
    {
        /// <summary>
        /// The top and bottom can be gradient.
        /// </summary>
        Vertical,
        /// <summary>
        /// The left and right can be gradient.
        /// </summary>
        Horizontal,
        /// <summary>
        /// Top-left to bottom-right.
        /// </summary>
        DiagonalLeftToRight,
        /// <summary>
        /// Top-right to bottom-left.
        /// </summary>
        DiagonalRightToLeft
    }
}
