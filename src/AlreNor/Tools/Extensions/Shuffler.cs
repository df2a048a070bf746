/*
 * Hands out items from a master list in random order without repeats until every pooled item has
 * been drawn. When the pool runs dry it is refilled from `allItems`. The item drawn last is left
 * out of that refill, so it never comes up twice in a row across cycles. `GetNext` and enumeration
 * share the same pool and `last` state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AlreNor.Tools.Extensions
{
    public class Shuffler<T> : IEnumerable
    {
        public Shuffler(Random random = null)
        {
            SetRandom(random);   
        }
        public Shuffler(IEnumerable<T> allItems, Random random = null)
        {
            this.allItems.AddRange(allItems);
            SetRandom(random);
        }

        /// <summary>
        /// Only refills when the pool is already empty. Otherwise it yields just what is left of
        /// the current cycle, then stops without refilling.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            if (IsPoolEmpty())
            {
                PopulatePool();
            }

            while (PoolCount > 0)
            {
                yield return PopRandomElement();
            }
        }

        public T GetNext()
        {
            if (IsPoolEmpty())
            {
                PopulatePool();
            }

            return PopRandomElement();
        }

        public ReadOnlyCollection<T> GetAllPossibleValues()
        {
            return allItems.AsReadOnly();
        }

        /// <summary>
        /// Items added here or through `AddRange` only reach the pool at the next refill.
        /// </summary>
        public void Add(T element)
        {
            allItems.Add(element);
        }

        /// <summary>
        /// Recording `last` at the moment the pool empties is what lets `PopulatePool` exclude it
        /// next time.
        /// </summary>
        private T PopRandomElement()
        {
            if (PoolCount == 0)
            {
                // Reached when `allItems` is empty, since a refill leaves the pool empty too.
                throw new ArgumentException("List of elements is empty !");
            }
            int index = random.Next(PoolCount);
            T el = pool[index];
            pool.RemoveAt(index);
    
            if(IsPoolEmpty())
            {
                last = el;
                hasLast = true;
            }
            
            return el;
        }

        /// <summary>
        /// The exclusion is skipped when only one item exists, otherwise the pool would be empty.
        /// Trace with A,B,C: if a cycle ends on A, the next cycle holds only B and C, so A is
        /// absent for that whole cycle.
        /// </summary>
        private void PopulatePool()
        {
            pool.Clear();
            pool.AddRange(allItems);

            if (PoolCount > 1 && hasLast)
            {
                RemoveLastFromPool();
            }
        }

        private void RemoveLastFromPool()
        {
            // Removes only the first occurrence, so duplicates of `last` in `allItems` still
            // appear.
            pool.Remove(last);
            last = default(T);
        }

        private int PoolCount => pool.Count;

        private bool IsPoolEmpty()
        {
            return PoolCount == 0;
        }

        /// <summary>
        /// A null argument keeps the field's own new `Random` instance.
        /// </summary>
        private void SetRandom(Random r)
        {
            if (r != null)
                random = r;
        }

        private T last;
        private bool hasLast;

        private readonly List<T> allItems = new List<T>();
        private readonly List<T> pool = new List<T>();
        private Random random = new Random();

        public void AddRange(IEnumerable<T> values)
        {
            allItems.AddRange(values);
        }
    }
}
