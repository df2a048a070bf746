namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// This changes how the gradient is rendered by the GradientEffect.
    /// </summary>
    public enum GradientMode
    {
        /// <summary>
        /// This will cause all of the graphics in the hierarchy attached to the GradientEffect to be rendered with the same gradient.
        /// If the hierarchy of graphics spans outside the assigned RectTransform then the colours will be spread over them all.
        /// If you want he same gradient to be allocated specifically to the bounds of the RectTransform use Local instead.
        /// </summary>
        Global,
        /// <summary>
        /// This will allocate a gradient to each individual object rather than Global when there are multiple graphics in the hierarchy.
        /// </summary>
        Local,
    }
}
