/*
 * Picks the random, last or first element of an array, and returns default(T) for an empty array
 * instead of throwing.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.Extensions {
    public static class ArrayExtension {
        public static T Random<T>(this T[] array) {
            // The integer Range excludes its maximum, so every index from 0 to Length - 1 can be
            // chosen.
            return array.Length > 0 ? array[UnityEngine.Random.Range(0, array.Length)] : default(T);
        }

        public static T Last<T>(this T[] array) {
            return array.Length > 0 ? array[array.Length - 1] : default(T);
        }

        public static T First<T>(this T[] array) {
            return array.Length > 0 ? array[0] : default(T);
        }
    }
}
