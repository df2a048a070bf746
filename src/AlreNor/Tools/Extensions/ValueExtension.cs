/*
 * Animates a number or vector from a start value to a target over a duration and reports each
 * frame's value through a callback. It also offers small conversions: angles to unit vectors, 2D
 * rotation, random offsets, hex strings to bytes, and bytes to textures or sprites. The int and
 * float counters each run as a coroutine started on MainThreadExecutor.instance. The Vector2 and
 * Vector3 counters reuse the float counter from 0 to 1 and scale the difference by that fraction.
 */
using AlreNor.Services.GameTools;
using AlreNor.Tools.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Extensions {
    public static class ValueExtension {
        /// <summary>
        /// Returns at once. Since a coroutine runs up to its first yield when started, stepAction
        /// gets its first value before this call returns.
        /// </summary>
        public static void IncrementTo(this int start, int target, float duration, Action<int> stepAction, Action finishAction = null, Easings.EasingFunctions easing = Easings.EasingFunctions.Linear) {
            MainThreadExecutor.instance.StartCoroutine(IntSubCountTo(start, target, duration, stepAction, finishAction, easing));
        }

        /// <summary>
        /// Uses Time.realtimeSinceStartup, so the count ignores Time.timeScale and still advances
        /// while the game is paused. If duration is zero or negative, the loop is skipped and only
        /// the final target step and finishAction run.
        /// </summary>
        private static IEnumerator IntSubCountTo(int start, int target, float duration, Action<int> stepAction, Action finishAction = null, Easings.EasingFunctions easing = Easings.EasingFunctions.Linear) {
            var diff = target - start;
            int value = start;
            var time = Time.realtimeSinceStartup;
            float elapsedTime = 0;
            while (elapsedTime < duration) {
                // Adds the real time since the previous frame, so elapsed time builds up frame by
                // frame. On the first pass it is near zero, so the first reported value is about
                // start.
                elapsedTime += Time.realtimeSinceStartup - time;
                time = Time.realtimeSinceStartup;
                float progress = elapsedTime / duration; //  interpolation value
                progress = Easings.Interpolate(progress, easing);
                // The cast truncates toward zero. For 0 to 10, progress 0.55 gives 5.5, reported
                // as 5. For 10 to 0, it gives 4.5, reported as 4.
                value = (int)(start + progress * diff);
                stepAction.Invoke(value);
                yield return null;
            }
            // The last frame can overshoot or stop short of exactly 1, so target is always sent
            // once after the loop.
            stepAction.Invoke(target);
            if (finishAction != null) {
                finishAction.Invoke();
            }
        }

        public static void IncrementTo(this float start, float target, float duration, Action<float> stepAction, Action finishAction = null, Easings.EasingFunctions easing = Easings.EasingFunctions.Linear) {
            MainThreadExecutor.instance.StartCoroutine(FloatSubCountTo(start, target, duration, stepAction, finishAction, easing));
        }

        private static IEnumerator FloatSubCountTo(float start, float target, float duration, Action<float> stepAction, Action finishAction = null, Easings.EasingFunctions easing = Easings.EasingFunctions.Linear) {
            var diff = target - start;
            float value = start;
            var time = Time.realtimeSinceStartup;
            float elapsedTime = 0;
            while (elapsedTime < duration) {
                elapsedTime += Time.realtimeSinceStartup - time;
                time = Time.realtimeSinceStartup;
                float progress = elapsedTime / duration; //  interpolation value
                progress = Easings.Interpolate(progress, easing);
                value = start + progress * diff;
                stepAction.Invoke(value);
                yield return null;
            }
            stepAction.Invoke(target);
            if (finishAction != null) {
                finishAction.Invoke();
            }
        }

        public static void IncrementTo(this Vector2 start, Vector2 target, float duration, Action<Vector2> stepAction, Action finishAction = null, Easings.EasingFunctions easing = Easings.EasingFunctions.Linear) {
            var diff = target - start;

            // Counts a float from 0 to 1 with the same duration and easing. Each fraction is
            // mapped back onto the vector, so all components stay in step.
            IncrementTo(0f, 1f, duration, val => {
                stepAction(start + diff * val);
            }, finishAction, easing);
        }

        public static void IncrementTo(this Vector3 start, Vector3 target, float duration, Action<Vector3> stepAction, Action finishAction = null, Easings.EasingFunctions easing = Easings.EasingFunctions.Linear) {
            var diff = target - start;

            IncrementTo(0f, 1f, duration, val => {
                stepAction(start + diff * val);
            }, finishAction, easing);
        }

        public static Vector2 DegreeToVector2(this float degree) {
            // For example, 90 degrees gives about (0, 1).
            return RadianToVector2(degree * Mathf.Deg2Rad);
        }

        public static Vector2 RadianToVector2(this float radian) {
            return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
        }

        public static bool AlmostEqual(this float a, float b, float epsilon) {
            return Math.Abs(a - b) < epsilon;
        }

        /// <summary>
        /// Pivot in the middle of the sprite, used by ToSprite.
        /// </summary>
        private static Vector2 centeredPivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Rotates counterclockwise: (1, 0) rotated by 90 gives about (0, 1). Vector2 is a struct,
        /// so the caller's vector is left unchanged.
        /// </summary>
        public static Vector2 Rotate(this Vector2 v, float degrees) {
            float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

            float tx = v.x;
            float ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (sin * tx) + (cos * ty);
            return v;
        }

        /// <summary>
        /// Uses the same range on both axes.
        /// </summary>
        public static Vector2 Random(this Vector2 v, float range) {
            return Random(v, range, range);
        }

        /// <summary>
        /// The x and y of v are replaced, not offset. The result is a random point in [-rangeX,
        /// rangeX] by [-rangeY, rangeY], with negative ranges treated as their absolute value.
        /// </summary>
        public static Vector2 Random(this Vector2 v, float rangeX, float rangeY) {
            if (rangeX < 0) {
                rangeX = -rangeX;
            }
            if (rangeY < 0) {
                rangeY = -rangeY;
            }

            v.x = UnityEngine.Random.Range(-rangeX, rangeX);
            v.y = UnityEngine.Random.Range(-rangeY, rangeY);
            return v;
        }

        public static byte[] ToByteArray(this string str) {
            // Expects hex pairs separated by hyphens: "0A-FF" gives {10, 255}.
            string[] hexPairs = str.Split('-');
            byte[] bytes = new byte[hexPairs.Length];
            for (int i = 0; i < hexPairs.Length; i++) {
                bytes[i] = Convert.ToByte(hexPairs[i], 16);
            }
            return bytes;
        }

        public static Texture2D ToTexture2D(this byte[] array, int width, int height) {
            var tex = new Texture2D(width, height);
            // LoadImage decodes PNG or JPG data and resizes the texture to the image's own
            // dimensions.
            tex.LoadImage(array);
            return tex;
        }

        public static Sprite ToSprite(this byte[] array, int width, int height) {
            var tex = array.ToTexture2D(width, height);
            // The sprite rectangle uses the given width and height starting at the bottom-left
            // corner.
            return Sprite.Create(tex, new Rect(0, 0, width, height), centeredPivot);
        }
    }
}
