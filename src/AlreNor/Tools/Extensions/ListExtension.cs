/*
 * Small helpers for `List<T>` that pick, remove or index elements. The `Random`, `Pop`, `Last` and
 * `First` methods return `default(T)` on an empty list instead of throwing. The other indexers
 * read the list directly and fail on an empty one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
	public static class ListExtension
	{
		/// <summary>
		/// `UnityEngine.Random.Range` with int bounds excludes the upper bound, so the index falls
		/// in 0..Count-1.
		/// </summary>
		public static T Random<T>(this List<T> array)
		{
			if (array.Count <= 0)
			{
				return default(T);
			}
			return array[UnityEngine.Random.Range(0, array.Count)];
		}

		/// <summary>
		/// Takes from the end, so the removal does not shift other elements.
		/// </summary>
		public static T Pop<T>(this List<T> array)
		{
			if (array.Count <= 0)
			{
				return default(T);
			}
			T result = array[array.Count - 1];
			array.RemoveAt(array.Count - 1);
			return result;
		}

		public static T Last<T>(this List<T> array)
		{
			return (array.Count <= 0) ? default(T) : array[array.Count - 1];
		}

		public static T First<T>(this List<T> array)
		{
			return (array.Count <= 0) ? default(T) : array[0];
		}

		/// <summary>
		/// Unlike `Random`, this has no empty-list check: with Count 0 the range yields 0 and
		/// `list[0]` throws.
		/// </summary>
		public static T RandomElement<T>(this List<T> list) where T : class
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static T RandomElement<T>(this List<T> list, System.Random random)
		{
			return list[random.Next(0, list.Count)];
		}

		public static T ClampElement<T>(this List<T> list, int index) where T : class
		{
			return list[Mathf.Clamp(index, 0, list.Count - 1)];
		}

		/// <summary>
		/// Wraps by remainder, for example index 7 on 3 elements gives 7 % 3 = 1. Only indices of 0
		/// or more stay in range.
		/// </summary>
		public static T LoopElement<T>(this List<T> list, int index)
		{
			return list[index % list.Count];
		}

		/// <summary>
		/// Odd laps run backwards, so the ends repeat. For 3 elements, indices 0 to 5 map to
		/// 0,1,2,2,1,0. For index 4, position is 1 and lap is 1 (odd), so it becomes 3-1-1 = 1.
		/// </summary>
		public static T PingPongElement<T>(this List<T> list, int index) where T : class
		{
			int position = index % list.Count;
			int lap = index / list.Count;
			if (lap % 2 != 0)
			{
				position = list.Count - position - 1;
			}
			return list[position];
		}

		public static bool Empty<T>(this List<T> list) where T : class
		{
			return list.Count == 0;
		}

		public static bool IsInRange<T>(this List<T> list, int index) where T : class
		{
			return index >= 0 && index < list.Count;
		}
	}
}
