/*
 * A tween target takes percentage updates over its duration, reports whether it is valid, and is
 * told when it has finished.
 */
namespace UnityEngine.UI.Extensions.Tweens {
    internal interface ITweenValue {
        void TweenValue (float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget ();
        void Finished ();
    }
}
