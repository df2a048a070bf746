/*
 * Builds a chain of steps, each a function returning an IEnumerator, and plays them in order as a
 * Unity coroutine, optionally after an initial delay and repeated a set number of times. Builder
 * methods append steps and return the same instance for chaining. The static Run and RunRepeat
 * helpers wrap one step in a private Sequence that starts from its constructor. GlobalCoroutine
 * drives playback and updates IsRunning, while RunRepeat clears the two stop flags before each
 * start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    public class Sequence
    {
        /// <summary>
        /// Steps are stored as factories called at play time; a null result makes the coroutine
        /// wait one frame.
        /// </summary>
        private readonly List<Func<IEnumerator>> _registeredCoroutines;
        /// <summary>
        /// _stopNow is checked before every step and ends playback at once; _stop is checked only
        /// at the start of each pass, so the current pass finishes first.
        /// </summary>
        private bool _stopNow;
        private bool _stop;

        public bool IsRunning { get; private set; }

        private Sequence(Func<IEnumerator> func = null, float initialDelay = 0f, float repeateRate = -1f, int numberOfRepeat = 1)
        {
            _registeredCoroutines = new List<Func<IEnumerator>>();
            _stop = false;
            _stopNow = false;

            // A sequence given a step starts immediately; the Create path passes none and waits
            // for Run.
            if (func != null)
            {
                _registeredCoroutines.Add(func);
                MainThreadExecutor.StartSequence(this, numberOfRepeat, initialDelay, repeateRate);
            }
        }

        public static Sequence Create()
        {
            return new Sequence();
        }

        public Sequence AddAction(Action function)
        {
            // The wrapper runs the action synchronously and returns null, which the coroutine
            // yields, so each plain action takes one frame.
            _registeredCoroutines.Add(() =>
            {
                function();
                return null;
            });
            return this;
        }

        public Sequence AddAction(IEnumerator enumerator)
        {
            _registeredCoroutines.Add(() => { return enumerator; });
            return this;
        }

        public Sequence AddSequence(Sequence seq)
        {
            // Copies the other sequence's steps as they are now; steps added to it later are not
            // included here.
            _registeredCoroutines.AddRange(seq._registeredCoroutines);

            return this;
        }

        public Sequence AddDelay(float time)
        {
            _registeredCoroutines.Add(() => { return CoroutineDelay(time); });
            return this;
        }

        IEnumerator CoroutineDelay(float time)
        {
            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// Ignore Time.Scale
        /// </summary>
        /// <param name="time"></param>
        public Sequence AddRealTimeDelay(float time)
        {
            _registeredCoroutines.Add(() => { return CouroutineRealTimeDelay(time); });        
            return this;
        }

        IEnumerator CouroutineRealTimeDelay(float time)
        {
            // WaitForSecondsRealtime is itself an enumerator, so it is returned rather than
            // yielded, and it waits regardless of Time.timeScale.
            return new WaitForSecondsRealtime(time);
        }

        public Sequence AddFrameDelay(int frameCount = 1)
        {
            _registeredCoroutines.Add(() => { return CoroutineFrameDelay(frameCount); });        
            return this;
        }

        IEnumerator CoroutineFrameDelay(int frameCount)
        {
            for (var i = 0; i < frameCount; i++)
            {
                yield return null;
            }
        }

        public void Clear()
        {
            _registeredCoroutines.Clear();
        }

        private const string IS_NOT_RUNNING = "Sequence is not Running";
        private const string IS_RUNNING = "Sequence is already Running";

        public void Stop()
        {
            if (!IsRunning)
            {
                Debug.LogWarning(IS_NOT_RUNNING);
            }
            _stop = true;
        }

        public void StopNow()
        {
            if (!IsRunning)
            {
                Debug.LogWarning(IS_NOT_RUNNING);
            }
            _stopNow = true;
        }

        public void Run(float delay = 0f)
        {
            RunRepeat(1, delay);
        }

        public static void Run(IEnumerator enumerator, float delay = 0f)
        {
            RunRepeat(enumerator, 1, delay);
        }

        public static void Run(Action function, float delay = 0f)
        {
            RunRepeat(function, 1, delay);
        }

        public void RunRepeat(int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            // A second start while running is rejected with a warning; otherwise both stop flags
            // are cleared so an earlier Stop does not end the new run.
            if (IsRunning)
            {
                Debug.LogWarning(IS_RUNNING);
                return;
            }
            _stop = false;
            _stopNow = false;
            MainThreadExecutor.StartSequence(this, numberOfRepeat, initialDelay, repeateRate);
        }

        private static void RunRepeat(IEnumerator enumerator, int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            new Sequence(() => enumerator, initialDelay, repeateRate, numberOfRepeat);
        }

        public static void RunRepeat(Func<IEnumerator> enumerator, int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            new Sequence(enumerator, initialDelay, repeateRate, numberOfRepeat);
        }

        public static void RunRepeat(Action function, int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            Func<IEnumerator> actionFunction = () =>
            {
                function();
                return null;
            };
            new Sequence(actionFunction, initialDelay, repeateRate, numberOfRepeat);
        }

        public void RunOn(MainThreadExecutor thread, float initialDelay = 0f, float repeateRate = -1f, int numberOfRepeat = 1)
        {
            thread.StartCoroutine(GlobalCoroutine(initialDelay, repeateRate, numberOfRepeat));
        }

        IEnumerator GlobalCoroutine(float initialDelay, float repeateRate, int numberOfRepeat)
        {
            var count = 0;

            IsRunning = true;

            yield return new WaitForSeconds(initialDelay);
            // The body runs at least once, even for numberOfRepeat 0, and a negative count repeats
            // until stopped. Example: numberOfRepeat 3 runs passes at count 0, 1 and 2, each
            // followed by a wait of repeateRate seconds, then exits with count 3.
            do
            {
                if (_stop)
                {
                    break;
                }

                foreach (var coroutine in _registeredCoroutines)
                {
                    if (_stopNow)
                    {
                        IsRunning = false;
                        // This early exit must clear IsRunning itself because it skips the reset
                        // at the end.
                        yield break;
                    }
                    yield return coroutine();
                }

                yield return new WaitForSeconds(repeateRate);
                count++;
            } while (numberOfRepeat < 0 || count < numberOfRepeat);

            IsRunning = false;
        }
    }
}
