/*
 * List helpers that append to a sequence without changing it, pick a random element, and remove or
 * replace in place the elements a predicate matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<X> Add<X>(this IEnumerable<X> bas, X newElem)
        {
            // The source is enumerated eagerly into a new list, so later changes to the source do
            // not show in the result.
            var basList = new List<X>();
            foreach (var x in bas)
            {
                basList.Add(x);
            }

            basList.Add(newElem);
            return basList.AsEnumerable();
        }

        public static X GetRandomElement<X>(this List<X> list)
        {
            // Null or empty lists give default(X) instead of throwing.
            if (list == null || list.Count == 0)
            {
                return default;
            }

            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static List<X> RemoveFilter<X>(this List<X> list, Func<X, bool> filter)
        {
            // Walking backwards keeps removals from shifting the indexes still to be visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var x = list[i];
                if (filter(x))
                {
                    list.Remove(x);
                }
            }

            return list;
        }

        public static List<X> ReplaceFilter<X>(this List<X> list, X newElement, Func<X, bool> filter)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var x = list[i];
                if (filter(x))
                {
                    list.Remove(x);
                    // The replacement lands at the end, beyond index i, so the downward loop never
                    // tests it.
                    list.Add(newElement);
                }
            }

            return list;
        }
    }
}
