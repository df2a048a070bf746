/*
 * Keeps named states, the active state, a history stack for going back and a key-value store
 * shared between states. Callers register states, enter one with SetState, then call OnDraw, which
 * forwards only to the active state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.DevTools.StateMachine
{
    /// <summary>
    /// Initialize runs on every entry through SetState, including back navigation, not just once.
    /// </summary>
    public abstract class State
    {
        public virtual void Initialize() { }
        public abstract void OnDraw();
    }

    public class StateManager
    {
        private State _activeState;

        private readonly Dictionary<string, State> _states;
        private readonly List<State> _statesStack;
        private readonly Dictionary<string, object> _sharedData;

        public StateManager()
        {
            _states = new Dictionary<string, State>();
            _statesStack = new List<State>();
            _sharedData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Going back needs the current entry plus at least one earlier entry.
        /// </summary>
        public bool CanGoBack => _statesStack.Count > 1;
        public bool IsInitialized => _activeState != null;

        public void OnDraw()
        {
            if (_activeState == null)
                return;

            _activeState.OnDraw();
        }

        public void RegisterState(string key, State newState)
        {
            _states.Add(key, newState);
        }

        public bool SetState(string stateKey, bool clearStack = false)
        {
            // Unknown keys throw, so a false result only means the state was already active.
            if (!_states.ContainsKey(stateKey))
                throw new Exception("State " + stateKey + " not found");

            return SetState(_states[stateKey], clearStack);
        }

        public bool SetState(State newState, bool clearStack = false)
        {
            // Re-selecting the active state does nothing: no push, no Initialize, and the stack is
            // kept even if clearStack is true.
            if (_activeState == newState)
                return false;

            _activeState = newState;

            if (clearStack)
                _statesStack.Clear();

            _statesStack.Add(newState);

            newState.Initialize();
            return true;
        }

        public bool SetToPreviousState()
        {
            if (!CanGoBack)
                return false;

            // previous state
            var stateToGo = _statesStack[_statesStack.Count - 2];

            // remove current state
            _statesStack.RemoveAt(_statesStack.Count - 1);
            // remove final state as it will be added in the set method
            _statesStack.RemoveAt(_statesStack.Count - 1);

            // Example: stack [A, B, C] becomes [A], then SetState pushes B back, giving [A, B]
            // with B active and re-initialized.
            SetState(stateToGo);

            return true;
        }

        public bool IsState(string state)
        {
            // An unregistered key makes the indexer throw KeyNotFoundException.
            return _activeState == _states[state];
        }

        public void StoreData(string key, object data)
        {
            _sharedData[key] = data;
        }

        public void RemoveData(string key)
        {
            _sharedData.Remove(key);
        }

        public object GetData(string key)
        {
            // A missing key and a key stored with null both return null.
            return _sharedData.ContainsKey(key) ? _sharedData[key] : null;
        }

        public string[] GetDataKeys()
        {
            string[] data = new string[] { };
            string keyList = ("DataKeys : ");
            foreach (string key in _sharedData.Keys)
            {
                keyList += (" " + key);
                data = data.Add(key).ToArray();
            }

            // Logs every key on one line after the prefix, even when there are none.
            UnityEngine.Debug.Log(keyList);

            return data;
        }
    }
}
