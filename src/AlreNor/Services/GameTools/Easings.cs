/*
 * Easing curves for tweens and counters. Interpolate maps a progress p in [0,1] through the chosen
 * curve: every curve starts at 0 and ends at 1, the Back and Elastic ones overshoot on the way.
 */
using UnityEngine;

namespace AlreNor.Services.GameTools
{
    public static class Easings
    {
        public enum EasingFunctions
        {
            Linear,
            QuadraticEaseIn,
            QuadraticEaseOut,
            QuadraticEaseInOut,
            CubicEaseIn,
            CubicEaseOut,
            CubicEaseInOut,
            QuarticEaseIn,
            QuarticEaseOut,
            QuarticEaseInOut,
            QuinticEaseIn,
            QuinticEaseOut,
            QuinticEaseInOut,
            SineEaseIn,
            SineEaseOut,
            SineEaseInOut,
            CircularEaseIn,
            CircularEaseOut,
            CircularEaseInOut,
            ExponentialEaseIn,
            ExponentialEaseOut,
            ExponentialEaseInOut,
            ElasticEaseIn,
            ElasticEaseOut,
            ElasticEaseInOut,
            BackEaseIn,
            BackEaseOut,
            BackEaseInOut,
            BounceEaseIn,
            BounceEaseOut,
            BounceEaseInOut
        }

        // Overshoot of the Back curves (about 10 %), and period of the Elastic ones.
        private const float BACK = 1.70158f;
        private const float ELASTIC_PERIOD = 0.3f;

        /// <summary>
        /// The eased value of the progress p (clamped to [0,1]) through the curve f.
        /// </summary>
        public static float Interpolate(this float p, EasingFunctions f)
        {
            p = Mathf.Clamp01(p);
            if (p == 0f || p == 1f)
                return p;

            // "In" curves are f(p), "Out" curves are 1 - f(1 - p), "InOut" ones run the In curve on
            // the first half and the Out curve on the second.
            switch (f)
            {
                case EasingFunctions.QuadraticEaseIn: return p * p;
                case EasingFunctions.QuadraticEaseOut: return Out(EasingFunctions.QuadraticEaseIn, p);
                case EasingFunctions.QuadraticEaseInOut: return InOut(EasingFunctions.QuadraticEaseIn, p);
                case EasingFunctions.CubicEaseIn: return p * p * p;
                case EasingFunctions.CubicEaseOut: return Out(EasingFunctions.CubicEaseIn, p);
                case EasingFunctions.CubicEaseInOut: return InOut(EasingFunctions.CubicEaseIn, p);
                case EasingFunctions.QuarticEaseIn: return p * p * p * p;
                case EasingFunctions.QuarticEaseOut: return Out(EasingFunctions.QuarticEaseIn, p);
                case EasingFunctions.QuarticEaseInOut: return InOut(EasingFunctions.QuarticEaseIn, p);
                case EasingFunctions.QuinticEaseIn: return p * p * p * p * p;
                case EasingFunctions.QuinticEaseOut: return Out(EasingFunctions.QuinticEaseIn, p);
                case EasingFunctions.QuinticEaseInOut: return InOut(EasingFunctions.QuinticEaseIn, p);
                case EasingFunctions.SineEaseIn: return 1f - Mathf.Cos(p * Mathf.PI / 2f);
                case EasingFunctions.SineEaseOut: return Mathf.Sin(p * Mathf.PI / 2f);
                case EasingFunctions.SineEaseInOut: return (1f - Mathf.Cos(p * Mathf.PI)) / 2f;
                case EasingFunctions.CircularEaseIn: return 1f - Mathf.Sqrt(1f - p * p);
                case EasingFunctions.CircularEaseOut: return Out(EasingFunctions.CircularEaseIn, p);
                case EasingFunctions.CircularEaseInOut: return InOut(EasingFunctions.CircularEaseIn, p);
                case EasingFunctions.ExponentialEaseIn: return Mathf.Pow(2f, 10f * (p - 1f));
                case EasingFunctions.ExponentialEaseOut: return Out(EasingFunctions.ExponentialEaseIn, p);
                case EasingFunctions.ExponentialEaseInOut: return InOut(EasingFunctions.ExponentialEaseIn, p);
                // A sine of period ELASTIC_PERIOD that grows exponentially and ends at 1.
                case EasingFunctions.ElasticEaseIn:
                    return -Mathf.Pow(2f, 10f * (p - 1f)) * Mathf.Sin((p - 1f - ELASTIC_PERIOD / 4f) * 2f * Mathf.PI / ELASTIC_PERIOD);
                case EasingFunctions.ElasticEaseOut: return Out(EasingFunctions.ElasticEaseIn, p);
                case EasingFunctions.ElasticEaseInOut: return InOut(EasingFunctions.ElasticEaseIn, p);
                // Pulls back below 0 first: p^2 ((s + 1) p - s).
                case EasingFunctions.BackEaseIn: return p * p * ((BACK + 1f) * p - BACK);
                case EasingFunctions.BackEaseOut: return Out(EasingFunctions.BackEaseIn, p);
                case EasingFunctions.BackEaseInOut: return InOut(EasingFunctions.BackEaseIn, p);
                case EasingFunctions.BounceEaseIn: return Out(EasingFunctions.BounceEaseOut, p);
                case EasingFunctions.BounceEaseOut: return Bounce(p);
                case EasingFunctions.BounceEaseInOut: return InOut(EasingFunctions.BounceEaseIn, p);
                default: return p;
            }
        }

        private static float Out(EasingFunctions easeIn, float p)
        {
            return 1f - (1f - p).Interpolate(easeIn);
        }

        private static float InOut(EasingFunctions easeIn, float p)
        {
            return p < 0.5f ? (2f * p).Interpolate(easeIn) / 2f : 0.5f + Out(easeIn, 2f * p - 1f) / 2f;
        }

        // Four parabolic bounces of falling height, touching 1 at 4/11, 8/11, 10/11 and 1.
        private static float Bounce(float p)
        {
            const float k = 121f / 16f;
            if (p < 4f / 11f)
                return k * p * p;
            if (p < 8f / 11f)
                return k * (p - 6f / 11f) * (p - 6f / 11f) + 0.75f;
            if (p < 10f / 11f)
                return k * (p - 9f / 11f) * (p - 9f / 11f) + 0.9375f;
            return k * (p - 21f / 22f) * (p - 21f / 22f) + 0.984375f;
        }
    }
}
