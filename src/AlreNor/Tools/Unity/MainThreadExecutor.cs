/*
 * A behaviour that lives for the whole run (created on first use, kept with DontDestroyOnLoad) and
 * runs work on the main thread: actions queued with ExecuteInUpdate or ExecuteInLateUpdate run in
 * its next Update or LateUpdate, and it hosts coroutines and Sequences for static code that has no
 * behaviour of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Services.DevTools;

namespace AlreNor.Tools.Unity
{
    public class MainThreadExecutor : MonoBehaviour
    {
        private static MainThreadExecutor _instance;
        private static readonly List<Action> _updateActions = new List<Action>();
        private static readonly List<Action> _lateUpdateActions = new List<Action>();

        /// <summary>
        /// The executor, created with DontDestroyOnLoad the first time it is needed.
        /// </summary>
        public static MainThreadExecutor instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("MainThreadExecutor");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<MainThreadExecutor>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Runs action in the executor's next Update.
        /// </summary>
        public static void ExecuteInUpdate(Action action)
        {
            Enqueue(_updateActions, action);
        }

        /// <summary>
        /// Runs action in the executor's next LateUpdate.
        /// </summary>
        public static void ExecuteInLateUpdate(Action action)
        {
            Enqueue(_lateUpdateActions, action);
        }

        /// <summary>
        /// Starts the coroutine on the executor.
        /// </summary>
        public static void ExecuteCoroutine(IEnumerator coroutine)
        {
            instance.StartCoroutine(coroutine);
        }

        /// <summary>
        /// Runs the sequence on the executor.
        /// </summary>
        public static void StartSequence(Sequence sequence, int numberOfRepeat, float initialDelay, float repeateRate)
        {
            sequence.RunOn(instance, initialDelay, repeateRate, numberOfRepeat);
        }

        private static void Enqueue(List<Action> queue, Action action)
        {
            // Makes sure an executor exists to drain the queue.
            _ = instance;
            lock (queue)
            {
                queue.Add(action);
            }
        }

        private static void Drain(List<Action> queue)
        {
            Action[] actions;
            lock (queue)
            {
                actions = queue.ToArray();
                queue.Clear();
            }
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        private void Update()
        {
            Drain(_updateActions);
        }

        private void LateUpdate()
        {
            Drain(_lateUpdateActions);
        }
    }
}
