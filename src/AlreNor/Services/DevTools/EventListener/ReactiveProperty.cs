using System;
using System.Collections.Generic;

namespace AlreNor.Services.DevTools.EventListener
{
    public class ActionDef<T>
    {
        internal ActionDef(Action<T, T> action, Func<T, T, bool> filter = null)
        {
            Action = (param, oldParam) =>
            {
                if (filter != null)
                {
                    if (filter(param, oldParam))
                    {
                        action(param, oldParam);
                    }
                }
                else
                {
                    action(param, oldParam);
                }
            };
            Filter = filter;
            Handler = action;
        }

        internal ActionDef(Action<T> action, Func<T, bool> filter = null) : this((newValue, oldValue) => action(newValue), filter != null ? (newValue, oldValue) => filter(newValue) : (Func<T, T, bool>)null)
        {
            Handler = action;
        }

        internal Action<T, T> Action { get; private set; }

        /// <summary>
        /// The handler as it was subscribed, to find it again.
        /// </summary>
        internal Delegate Handler { get; private set; }

        internal UnityEngine.Object Target { get; private set; }

        internal Func<T, T, bool> Filter;

        private bool TargetSet = false;

        internal bool Subscribable()
        {
            if (TargetSet && Target == null)
            {
                return false;
            }
            return true;
        }

        public void TakeUntilDestroy(UnityEngine.Object target)
        {
            TargetSet = true;
            Target = target;
        }
    }

    public class ReactiveProperty<T>
    {
        private List<ActionDef<T>> _actions;
        private T _value;
        private T _oldValue;

        /// <summary>
        /// Follows an event associated with the current notification
        /// to warning any updates are made.
        /// </summary>
        /// <param name="action">Action is called with the new value</param>
        /// <param name="filter">Only call the Action if the filter is respected.
        /// First argument is the new value and the second is the old.</param>
        /// <returns>An object which can tells you if the object has expired and a function allowing
        /// you to make that the subscription is cleanly deleting when the GameObject it is attached to is destroyed.</returns>
        public ActionDef<T> Subscribe(Action<T> action, Func<T, bool> filter = null)
        {
            var actionDef = Contains(action);
            if (actionDef == null)
            {
                actionDef = new ActionDef<T>(action, filter);
                _actions.Add(actionDef);
            }

            return actionDef;
        }

        /// <summary>
        /// Follows an event associated with the current notification
        /// to warning any updates are made.
        /// </summary>
        /// <param name="action">Action is called with the new value and old value.</param>
        /// <param name="filter">Only call the Action if the filter is respected.
        /// First argument is the new value and the second is the old.</param>
        /// <returns>An object which can tells you if the object has expired and a function allowing
        /// you to make that the subscription is cleanly deleting when the GameObject it is attached to is destroyed.</returns>
        public ActionDef<T> Subscribe(Action<T, T> action, Func<T, T, bool> filter = null)
        {
            var actionDef = Contains(action);
            if (actionDef == null)
            {
                actionDef = new ActionDef<T>(action, filter);
                _actions.Add(actionDef);
            }

            return actionDef;
        }

        public void SetValueAndForceNotify(T value)
        {
            _oldValue = _value;
            _value = value;
            NotifyAll();
        }

        private ActionDef<T> Contains(Delegate action)
        {
            if (_actions == null)
            {
                _actions = new List<ActionDef<T>>();
            }

            foreach (var actionDef in _actions)
            {
                if (actionDef.Handler.Equals(action))
                {
                    return actionDef;
                }
            }

            return null;
        }

        internal void NotifyAll()
        {
            if (_actions == null || _actions.Count == 0)
            {
                return;
            }

            for (var i = _actions.Count - 1; i >= 0; i--)
            {
                if (!_actions[i].Subscribable())
                {
                    _actions.Remove(_actions[i]);
                }
                else
                {
                    _actions[i].Action(_value, _oldValue);
                }
            }
        }
    }
}
