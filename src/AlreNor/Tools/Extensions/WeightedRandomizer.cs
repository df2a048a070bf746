/*
 * Picks a random item with probability proportional to its weight. Entries keep their insertion
 * order in a serialized list. RandomElement walks that list, subtracting weights until the random
 * number falls inside one entry. Normalize rescales the weights in place so they sum to 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Tools.Extensions {

    [Serializable]
    public class WeightedRandomizer<T> : IEnumerable {
        [Serializable]
        public class Entry {
            public Entry(double weight, T item) {
                Weight = weight;
                Item = item;
            }
            [field: SerializeField]
            public double Weight { get; set; }
            [field: SerializeField]
            public T Item { get; set; }
        }

        [SerializeField]
        List<Entry> pool = new List<Entry>();

        public WeightedRandomizer() { }

        public WeightedRandomizer(double weight, T item) {
            Add(weight, item);
        }

        public WeightedRandomizer(Entry entry) {
            Add(entry);
        }

        /// <summary>
        /// Yields Entry objects rather than bare items, which is what the non-generic IEnumerable
        /// allows.
        /// </summary>
        public IEnumerator GetEnumerator() {
            foreach (var entry in pool) {
                yield return entry;
            }
        }

        public T RandomElement() {
            if (pool.Count == 0) {
                // An empty pool has no weight range to pick from.
                throw new Exception("Cannot call next on a empty pool !");
            }
            // Draws a number below the total weight (the int Range excludes its max). With weights
            // 1 and 3 (sum 4), a draw of 2.5 is not below 1, leaves 1.5 after subtracting, and then
            // falls under 3, so the second item is chosen.
            double rnd = UnityEngine.Random.Range(0, int.MaxValue) / (double) int.MaxValue * GetWeightsSum();
            foreach (var entry in pool) {
                if (rnd < entry.Weight) {
                    return entry.Item;
                }
                rnd -= entry.Weight;
            }
            throw new Exception("This code is unreachable");
        }

        /// <summary>
        /// Relative odds stay the same: weights 1 and 3 become 0.25 and 0.75.
        /// </summary>
        public void Normalize() {
            var t = GetWeightsSum();
            foreach (var entry in pool) {
                entry.Weight /= t;
            }
        }

        double GetWeightsSum() {
            double t = 0;
            foreach (var entry in pool) {
                t += entry.Weight;
            }
            return t;
        }

        public void Add(double weight, T item) {
            pool.Add(new Entry(weight, item));
        }

        public void Add(Entry entry) {
            pool.Add(entry);
        }

        public void AddRange(IEnumerable<Entry> range) {
            pool.AddRange(range);
        }
    }
}
