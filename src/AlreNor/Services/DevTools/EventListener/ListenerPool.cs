using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.EventListener
{
    public class ListenerPool
    {
        private readonly Dictionary<string, object> _listeners;

        internal ListenerPool()
        {
            _listeners = new Dictionary<string, object>();
        }

        public ReactiveProperty<T> GetNotification<T>(string key)
        {
            if(_listeners.ContainsKey(key))
            {
                var reactive = _listeners[key] as ReactiveProperty<T>;
                if (reactive != null)
                    return reactive;
                else
                    throw new Exception("The Reactive property you ask is not of the same type.");
            }

            var property = new ReactiveProperty<T>();
            _listeners.Add(key, property);
            return property;
        }

        /// <summary>
        /// Stop to listening as soon as the target is destroyed.
        /// </summary>
        /// <typeparam name="T">Type of paramater sent</typeparam>
        /// <param name="key">The key for the event with the correct type</param>
        /// <param name="target">The object that is listening (most of the time the GameObject which use it),
        /// the listen is removed automatically when that object is destroyed. You must use GameObject
        /// because of inheritance.</param>
        /// <param name="action">The associated action you want to be triggered when the event is triggered.
        /// Newvalue is the received data and oldValue is the last data sent.</param>
        /// <param name="filter">If there is a filter and if it's returning TRUE then the action will be called, not called otherwise</param>
        public void SubscribeUntilDestroy<T>(string key, GameObject target, Action<T, T> action, Func<T, T, bool> filter = null)
        {
            var notification = GetNotification<T>(key);
            var subscriber = notification.Subscribe(action, filter);
            subscriber.TakeUntilDestroy(target);
        }

        /// <summary>
        /// Stop to listening as soon as the target is destroyed.
        /// </summary>
        /// <typeparam name="T">Type of paramater sent</typeparam>
        /// <param name="key">The key for the event with the correct type</param>
        /// <param name="target">The object that is listening (most of the time the GameObject which use it),
        /// the listen is removed automatically when that object is destroyed. You must use GameObject
        /// because of inheritance.</param>
        /// <param name="action">The associated action you want to be triggered when the event is triggered.
        /// Newvalue is the received data and oldValue is the last data sent actually.</param>
        /// <param name="filter">If there is a filter and if it's returning TRUE then the action will be called, not called otherwise</param>
        public void SubscribeUntilDestroy<T>(string key, GameObject target, Action<T> action, Func<T, bool> filter = null)
        {
            var notification = GetNotification<T>(key);
            var subscriber = notification.Subscribe(action, filter);
            subscriber.TakeUntilDestroy(target);
        }

        public void SetValueAndForceNotify<T>(string key, T value)
        {
            Trigger(key, value);
        }

        public void Trigger<T>(string key, T value)
        {
            var notification = GetNotification<T>(key);
            notification.SetValueAndForceNotify(value);
        }

        public void ForceNotify<T>(string key)
        {
            var notification = GetNotification<T>(key);
            notification.NotifyAll();
        }
    }
}
