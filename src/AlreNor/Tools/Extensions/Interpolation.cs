/*
 * Easing curves that map a progress value t to an eased value, each starting at 0 for t=0 and
 * ending at 1 for t=1. The Interpolations table pairs every Type member with its function, and
 * Interpolate looks the function up by Type. The InterpolationParam overloads first turn elapsed
 * time into progress by dividing by Duration. Only Boing clamps its input, and Swing, SwingIn,
 * SwingOut and Boing can leave the 0 to 1 range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class Interpolation
    {
        public enum Type
        {
            Lin,
            Sin,
            Cos,
            Exp,
            Smooth,
            Smoother,
            Boing,
            Circle,
            Swing,
            SwingIn,
            SwingOut,
            BounceOut,
            CircleOut,
            Exp10Out,
            Swing4Out,
            SinOut,
            Swing8Out,
            Swing6Out,
        }

        public delegate float InterpolateFunc(float t);

        [Serializable]
        public class InterpolationParam
        {
            public readonly float Duration;
            public readonly Type Type;

            public InterpolationParam()
            {
                Duration = 0.1f;
                Type = Type.Exp;
            }
        }

        public static float Interpolate(InterpolationParam param, float t)
        {
            // Here t is elapsed time. With the default 0.1 duration, t=0.05 gives progress 0.5,
            // which Exp maps to 0.25.
            return Interpolate(param.Type, t / param.Duration);
        }

        public static float Interpolate(Type interpolationType, float t)
        {
            var contains = Interpolations.ContainsKey(interpolationType);
            // Every Type member has a table entry, so this linear fallback is reached only for
            // values cast from outside the enum.
            return contains ? Interpolations[interpolationType](t) : t;
        }

        public static float Lerp(float t, float from, float to, InterpolationParam param)
        {
            // Mathf.Lerp clamps its factor to [0,1], so overshoot from curves such as SwingOut or
            // Boing is cut off here.
            return Mathf.Lerp(from, to, Interpolate(param.Type, t / param.Duration));
        }

        public static float Lin(float t)
        {
            return t;
        }

        public static float Sin(float t)
        {
            return Mathf.Sin(t * Mathf.PI * 0.5f);
        }

        public static float SinOut(float t)
        {
            return Mathf.Sin(t * Mathf.PI / 2);
        }

        public static float Cos(float t)
        {
            return 1.0f - Mathf.Cos(t * Mathf.PI * 0.5f);
        }

        public static float Exp(float t)
        {
            return t * t;
        }

        public static float Smooth(float t)
        {
            return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
        }

        public static float Smoother(float t)
        {
            // This is 6t^5 - 15t^4 + 10t^3, whose first and second derivatives are zero at both
            // ends; t=0.5 gives 0.5.
            return t * t * t * (t * (6f * t - 15f) + 10f);
        }

        public static float Boing(float t)
        {
            t = Mathf.Clamp01(t);
            // A sine wobble that speeds up as t grows, damped by (1-t)^2.2, is added to t and
            // scaled by 1+1.2(1-t); both effects vanish at t=1, giving 1.
            return (float) ((Mathf.Sin((float) (t * Mathf.PI * (0.2 + 2.5 * t * t * t))) * Mathf.Pow(1f - t, 2.2f) + t) *
                            (1f + 1.2 * (1f - t)));
        }

        public static float Circle(float t)
        {
            // Two quarter circles joined at (0.5, 0.5); t=0.75 gives about 0.93.
            if (t <= .5f)
            {
                t *= 2;
                return (1 - Mathf.Sqrt(1 - t * t)) / 2;
            }

            t--;
            t *= 2;
            return (Mathf.Sqrt(1 - t * t) + 1) / 2;
        }

        public static float CircleOut(float t)
        {
            t--;
            return Mathf.Sqrt(1 - t * t);
        }

        public static float Swing(float t)
        {
            // The first half dips below 0 and the second overshoots 1: t=0.25 gives -0.125.
            if (t <= .5f)
            {
                t *= 2;
                return t * t * (4 * t - 3) / 2;
            }

            t--;
            t *= 2;
            return t * t * (4 * t + 3) / 2 + 1;
        }

        public static float SwingIn(float t)
        {
            return 1 - SwingOut(1 - t);
        }

        private static float SwingOut(float t, float rate)
        {
            t--;
            // With s = t - 1 this is s²((rate+1)s + rate) + 1, which gives 0 at t=0 and 1 at t=1.
            // At t=0.8, rate 2 gives 1.056, and higher rates overshoot further.
            return t * t * ((rate + 1) * t + rate) + 1;
        }

        public static float SwingOut(float t)
        {
            return SwingOut(t, 2);
        }

        public static float Swing4Out(float t)
        {
            return SwingOut(t, 4);
        }

        public static float Swing6Out(float t)
        {
            return SwingOut(t, 6);
        }

        public static float Swing8Out(float t)
        {
            return SwingOut(t, 8);
        }

        private static readonly float[] BouncesWidths = new float[] {0.34f, 0.34f, 0.2f, 0.15f};
        private static readonly float[] BouncesHeights = new float[] {1, 0.26f, 0.11f, 0.03f};

        public static float BounceOut(float t)
        {
            if (t == 1) return 1;
            // Shifting by half the first width puts t=0 at the middle of the first arc, where the
            // dip is full, so the curve starts at 0.
            t += BouncesWidths[0] / 2;
            float width = 0, height = 0;
            int n, count;
            for (n = 0, count = BouncesWidths.Length; n < count; n++)
            {
                width = BouncesWidths[n];
                if (t <= width)
                {
                    height = BouncesHeights[n];
                    break;
                }

                t -= width;
            }

            // With t normalized inside its arc this reduces to 1 - 4·height·t(1-t): 1 - height
            // mid-arc and 1 at the arc ends. Input past the last arc (above about 0.86) keeps
            // height 0 and gets 1.
            t /= width;
            var z = 4f / width * height * t;
            return 1f - (z - z * t) * width;
        }

        public static float Exp10Out(float t)
        {
            // Subtracting a, the raw value at t=1, and rescaling by 1/(1-a) makes t=0 give exactly
            // 0 and t=1 exactly 1.
            float a = (float) Math.Pow(2, -10);
            float b = 1f / (1 - a);
            return 1f - ((float) Math.Pow(2, -10f * t) - a) * b;
        }

        public static readonly Dictionary<Type, InterpolateFunc> Interpolations = new Dictionary<Type, InterpolateFunc>
        {
            {Type.Lin, (Lin)},
            {Type.Sin, (Sin)},
            {Type.Cos, (Cos)},
            {Type.Exp, (Exp)},
            {Type.Smooth, (Smooth)},
            {Type.Smoother, (Smoother)},
            {Type.Boing, (Boing)},
            {Type.Circle, (Circle)},
            {Type.CircleOut, (CircleOut)},
            {Type.Swing, (Swing)},
            {Type.SwingIn, (SwingIn)},
            {Type.SwingOut, (SwingOut)},
            {Type.BounceOut, (BounceOut)},
            {Type.Exp10Out, (Exp10Out)},
            {Type.Swing4Out, (Swing4Out)},
            {Type.Swing6Out, (Swing6Out)},
            {Type.Swing8Out, (Swing8Out)},
            {Type.SinOut, (SinOut)},
        };
    }
}
