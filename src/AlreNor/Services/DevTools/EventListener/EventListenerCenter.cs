/*
 * Keeps a static map of named ListenerPool instances, creating each on first request, and sends
 * its Subscribe and TriggerEvent shortcuts to the pool named "default".
 */
using System;
using System.Collections.Generic;

namespace AlreNor.Services.DevTools.EventListener
{
    public static class EventListenerCenter
    {
        private static readonly Dictionary<string, ListenerPool> Pools = new Dictionary<string, ListenerPool>();

        public static ListenerPool Default
        {
            get
            {
                return GetPool();
            }
        }

        public static void Subscribe<T>(string key, UnityEngine.GameObject target, Action<T, T> action, Func<T, T, bool> filter = null)
        {
            Default.SubscribeUntilDestroy(key, target, action, filter);
        }

        public static void Subscribe<T>(string key, UnityEngine.GameObject target, Action<T> action, Func<T, bool> filter = null)
        {
            Default.SubscribeUntilDestroy(key, target, action, filter);
        }

        public static void TriggerEvent<T>(string key, T value)
        {
            Default.Trigger(key, value);
        }

        /// <summary>
        /// Creates and registers the pool for an unseen key, so two calls with the same key return
        /// the same instance.
        /// </summary>
        public static ListenerPool GetPool(string key = "default")
        {
            if (Pools.ContainsKey(key))
            {
                return Pools[key];
            }

            var pool = new ListenerPool();
            Pools.Add(key, pool);

            return pool;
        }

        /// <summary>
        /// Removing a key only drops it from the map; a later GetPool with that key builds a new,
        /// empty pool.
        /// </summary>
        public static void DestroyPool(string key)
        {
            if (Pools.ContainsKey(key))
            {
                Pools.Remove(key);
            }
        }
    }
}
