/* Part of the Unity engine stand-in: coroutines run by EngineLoop. A coroutine is a stack of
 * IEnumerators (nested ones are pushed) with one pending wait (null, seconds, end of frame,
 * another coroutine, an AsyncOperation). */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator first;
        internal bool done, endOfFrame;
        float resumeTime; bool timed; int yieldFrame;
        Coroutine waitCoroutine; AsyncOperation waitOp;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; first = routine; if (routine != null) stack.Push(routine); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
            var c = new Coroutine(owner, routine);
            all.Add(c);
            // A coroutine whose owner is inactive or destroyed stops silently here and a finished
            // Coroutine is returned, whereas Unity logs an error saying the game object is
            // inactive and does not start the coroutine.
            c.Advance();
            return c;
        }

        internal void Stop() { done = true; all.Remove(this); }
        internal static void StopAll(MonoBehaviour owner, IEnumerator routine) {
            foreach (var c in all.ToArray())
                if (ReferenceEquals(c.owner, owner) && (routine == null || ReferenceEquals(c.first, routine))) c.Stop();
        }

        bool OwnerAlive => !owner.destroyed && owner.go != null && !owner.go.destroyed && owner.go.activeInHierarchy;

        /// <summary>True when the pending wait is over and the coroutine may run in this phase.</summary>
        internal bool Ready(bool endOfFramePhase) {
            if (done) return false;
            if (endOfFramePhase) return endOfFrame;
            if (endOfFrame || yieldFrame >= Time.frameCount) return false;
            if (timed) return Time.time >= resumeTime - 1e-4f; // tolerance for float steps
            if (waitCoroutine != null) return waitCoroutine.done;
            if (waitOp != null) return waitOp.isDone;
            return true;
        }

        internal void Advance() {
            timed = false; endOfFrame = false; waitCoroutine = null; waitOp = null;
            while (!done) {
                if (!OwnerAlive) { Stop(); return; }
                if (stack.Count == 0) { Stop(); return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception e) { Debug.LogException(e); Stop(); return; }
                if (!more) { stack.Pop(); continue; }
                yieldFrame = Time.frameCount;
                switch (top.Current) {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: timed = true; resumeTime = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: endOfFrame = true; return;
                    case Coroutine c: if (c.done) continue; waitCoroutine = c; return;
                    case AsyncOperation op: if (op.isDone) continue; waitOp = op; return;
                    default: return; // null and anything else: next frame
                }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (the normal or the end-of-frame phase).</summary>
        internal static void RunPhase(bool endOfFramePhase) {
            foreach (var c in all.ToArray()) {
                if (c.done) continue;
                if (!c.OwnerAlive) { c.Stop(); continue; }
                if (c.Ready(endOfFramePhase)) c.Advance();
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        float waitTime, until = -1f;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting {
            get {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until - 1e-4f) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly System.Func<bool> predicate;
        public WaitUntil(System.Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly System.Func<bool> predicate;
        public WaitWhile(System.Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that completes later (scene loads, web requests); coroutines can wait on it.</summary>
    public class AsyncOperation : YieldInstruction {
        bool done;
        float _progress;
        Action<AsyncOperation> _completed;

        public bool isDone => done;
        public float progress => done ? 1f : _progress;
        /// <summary>Raised when the operation finishes; a handler added afterwards runs at once.</summary>
        public event Action<AsyncOperation> completed {
            add { if (done) value?.Invoke(this); else _completed += value; }
            remove { _completed -= value; }
        }

        protected internal void SetProgress(float p) { _progress = p; }
        /// <summary>Marks the operation done and raises completed (used by the stand-in's loaders).</summary>
        protected internal void Complete() {
            if (done) return;
            done = true;
            var c = _completed; _completed = null;
            c?.Invoke(this);
        }
    }
}
