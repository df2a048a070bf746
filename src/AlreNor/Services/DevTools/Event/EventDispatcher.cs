/*
 * A static event bus keyed by event name. Listen stores a Handler<T> under the name with a new id,
 * Unlisten removes it by that id, and Trigger calls each stored handler in order with the value.
 * Trigger drops handlers whose IListenerRef reports disposed, and ComponentListenerRef disposes
 * itself when its Unity component is destroyed, so its handlers are dropped at the next trigger.
 * Listeners and triggers of one event name must use the same T, since Trigger casts every handler
 * to Handler<T>.
 */
using System;
using UnityEngine;

namespace AlreNor.Services.DevTools.Event {
	public class ComponentListenerRef : MonoBehaviour, IListenerRef {
		private ListenerRef _listenerRef;

		public Action OnDisposeMethod;

		public ComponentListenerRef() {
			_listenerRef = new ListenerRef();
		}

		#region IListenerRef implementation
		public void Dispose() {
			// OnDisposeMethod runs only while the inner ref is not yet disposed, and before that
			// ref is disposed.
			if (!IsDisposed()) OnDispose();
			_listenerRef.Dispose();
		}
		public bool IsDisposed() {
			return _listenerRef.IsDisposed();
		}
		public void Dispose(bool disposing) {
			if (disposing && !IsDisposed()) OnDispose();
			_listenerRef.Dispose(disposing);
		}
		public void OnDispose() {
			if (OnDisposeMethod != null) {
				OnDisposeMethod();
			}
		}
		#endregion

		private void OnDestroy() {
			Dispose();
		}
	}

	internal class Handler<T> : HandlerId, IHandler {
		public readonly Action<T> HandlerAction;
		public Handler(IListenerRef listener, Action<T> action, int id) : base(listener, id) {
			HandlerAction = action;
		}
	}

	internal class HandlerId : IHandler
	{
		public int Id;
		public readonly IListenerRef Listener;
		public HandlerId(IListenerRef listener, int id) {
			Listener = listener;
			Id = id;
		}
		public int GetId() { return Id; }
	}

	public class EventDispatcher {
        protected static int _id = 0;
		protected static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<object>> _listener = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<object>>();

		//Listen to an event. Has the option to add a filter to listen only conditionally.
		public static int Listen<T>(IListenerRef listener, string eventName, Action<T> action, Func<T, bool> filter = null) {
			var handlerAction = action;
			if (filter != null) {
				handlerAction = (value) => {
										if (filter(value)) { action(value); }
									};
			}

			if (!_listener.ContainsKey(eventName)) _listener.Add(eventName, new System.Collections.Generic.List<object>());
			var handler = new Handler<T>(listener, handlerAction, GetId());
			_listener[eventName].Add(handler);
			return handler.Id;
		}

		/// <summary>
		/// Returns 1 when the handler is removed, -1 for an unknown event name and -2 for an
		/// unknown id; removing the last handler also removes the name.
		/// </summary>
		public static int Unlisten(string eventName, int idHandler) {
			if (!_listener.ContainsKey(eventName)) return -1;

			for (int i = 0; i < _listener[eventName].Count; ++i) {
				var handler = (HandlerId)_listener[eventName][i];
				if (handler.GetId() == idHandler) {
					_listener[eventName].RemoveAt(i);
					if (_listener[eventName].Count == 0) _listener.Remove(eventName);
					return 1;
				}
			}

			return -2;
		}

		public static void Trigger<T>(string eventName, T eventValue) {
			if (!_listener.ContainsKey(eventName)) {
				Debug.LogWarning("Event " + eventName + " triggered but there is no body to listen... \n" + eventName + " is very sad");
				return;
			}

			var handlers = _listener[eventName];
			for (int i = 0; i < handlers.Count; ++i) {
				var handler = (Handler<T>)handlers[i];

				//Dipose if the listener is disposed
				if (handler.Listener.IsDisposed()) {
					// Stepping back before removing lets ++i land on the next handler: with
					// [A,B,C] and B disposed at i=1, i becomes 0, the list becomes [A,C] and the
					// loop goes on at C.
					i--;
					handlers.Remove(handler);
					continue;
				}

				handler.HandlerAction(GetValue(eventValue));
				//The handler may have unlistened itself or an earlier handler: the next one then sits at i
				if (i >= handlers.Count || handlers[i] != handler) i--;
			}
		}

		private static int GetId() {
			// Ids start at 1 and grow, so they never equal Unlisten's negative codes.
			return ++_id;
		}

		private static T GetValue<T>(T baseValue) {
			// Each handler gets its own Clone() of an ICloneable value instead of the shared
			// instance.
			if (baseValue is ICloneable) {
				ICloneable iCloneable = baseValue as ICloneable;
				baseValue = (T)iCloneable.Clone();
			}

			return baseValue;
		}
	}
}
