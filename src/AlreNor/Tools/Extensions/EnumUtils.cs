/*
 * Static helpers that list an enum type's declared values, pick one at random or by wrapped index,
 * and test integer bit flags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class EnumUtils
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return System.Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static IEnumerable<T> GetEnumValues<T>(this T t)
        {
            return System.Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static List<T> GetValuesAsList<T>()
        {
            return new List<T>(System.Enum.GetValues(typeof(T)).Cast<T>());
        }

        public static T RandomElement<T>()
        {
            List<T> list = GetValuesAsList<T>();
            return list[Random.Range(0, list.Count)];
        }

        public static T LoopElement<T>(int index)
        {
            List<T> list = GetValuesAsList<T>();
            // Non-negative indexes wrap around. For example, with five values, index 7 gives
            // element 2.
            return list[index % list.Count];
        }

        public static bool HasFlag(int me, int flag)
        {
            // True only when every bit of flag is set in me: 0b0110 with flag 0b0100 is true, with
            // 0b0101 false, and a zero flag is always true.
            return (me & flag) == flag;
        }
    }
}
