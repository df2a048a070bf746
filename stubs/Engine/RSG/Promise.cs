/* Stands in for the RSG promise library: a small working promise that settles once (resolved with a
 * value or rejected with an exception) and runs its handlers then, or at once when added later.
 * Then/Catch/Finally return new promises; a rejection or a throwing handler flows to the next Catch. */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public enum PromiseState { Pending, Rejected, Resolved }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<U> Then<U>(Func<T, U> onResolved);
        IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        IPromise<T> Catch(Func<Exception, IPromise<T>> onRejected);
        IPromise<T> Finally(Action onComplete);
        void Done();
    }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise<U> Then<U>(Func<IPromise<U>> onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        void Done();
    }

    /// <summary>Settling and handler bookkeeping shared by both promise kinds.</summary>
    public abstract class PromiseBase<T>
    {
        private T value;
        private Exception error;
        private List<Action> handlers = new List<Action>();

        public PromiseState CurState { get; private set; }

        protected void Settle(PromiseState state, T value, Exception error)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("The promise is already " + CurState.ToString().ToLower() + ".");
            this.value = value;
            this.error = error;
            CurState = state;
            var run = handlers;
            handlers = null;
            foreach (var handler in run) handler();
        }

        internal void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            Action handler = () =>
            {
                if (CurState == PromiseState.Resolved) onResolved(value);
                else onRejected(error);
            };
            if (CurState == PromiseState.Pending) handlers.Add(handler);
            else handler();
        }

        /// <summary>Runs body; a throw rejects next instead of escaping.</summary>
        internal static void Guard(Action<Exception> reject, Action body)
        {
            try { body(); }
            catch (Exception e) { reject(e); }
        }

        /// <summary>
        /// Only this stub's own Promise&lt;U&gt; or Promise class can be followed here, so any
        /// other IPromise implementation fails the cast, while RSG chains onto any IPromise a
        /// handler returns.
        /// </summary>
        internal static void Follow<U>(IPromise<U> source, Promise<U> next)
        {
            if (source == null) throw new NullReferenceException("A handler returned a null promise.");
            ((Promise<U>)source).Subscribe(next.Resolve, next.Reject);
        }

        internal static void Follow(IPromise source, Promise next)
        {
            if (source == null) throw new NullReferenceException("A handler returned a null promise.");
            ((Promise)source).Subscribe(_ => next.Resolve(), next.Reject);
        }

        public void Done()
        {
            // An unhandled rejection is only logged through Debug.LogError here, whereas RSG
            // raises its Promise.UnhandledException event.
            Subscribe(_ => { }, e => UnityEngine.Debug.LogError("Unhandled promise rejection: " + e));
        }
    }

    public class Promise<T> : PromiseBase<T>, IPromise<T>
    {
        public void Resolve(T value) { Settle(PromiseState.Resolved, value, null); }

        public void Reject(Exception ex) { Settle(PromiseState.Rejected, default(T), ex ?? new Exception("Rejected")); }

        public static IPromise<T> Resolved(T value)
        {
            var p = new Promise<T>();
            p.Resolve(value);
            return p;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var p = new Promise<T>();
            p.Reject(ex);
            return p;
        }

        /// <summary>Resolves with every value, in order, once all resolve; rejects at the first rejection.</summary>
        public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            var list = promises.ToList();
            var next = new Promise<IEnumerable<T>>();
            var results = new T[list.Count];
            int left = list.Count;
            if (left == 0) next.Resolve(results);
            // Each input must be this stub's Promise<T> because of the cast, while RSG's All
            // accepts any IPromise<T>.
            for (int i = 0; i < list.Count; i++)
            {
                int index = i;
                ((Promise<T>)list[i]).Subscribe(v =>
                {
                    results[index] = v;
                    if (--left == 0 && next.CurState == PromiseState.Pending) next.Resolve(results);
                }, e => { if (next.CurState == PromiseState.Pending) next.Reject(e); });
            }
            return next;
        }

        public IPromise Then(Action<T> onResolved)
        {
            var next = new Promise();
            Subscribe(v => Guard(next.Reject, () => { onResolved(v); next.Resolve(); }), next.Reject);
            return next;
        }

        public IPromise<U> Then<U>(Func<T, U> onResolved)
        {
            var next = new Promise<U>();
            Subscribe(v => Guard(next.Reject, () => next.Resolve(onResolved(v))), next.Reject);
            return next;
        }

        public IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved)
        {
            var next = new Promise<U>();
            Subscribe(v => Guard(next.Reject, () => Follow(onResolved(v), next)), next.Reject);
            return next;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            var next = new Promise();
            Subscribe(v => Guard(next.Reject, () => Follow(onResolved(v), next)), next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(_ => next.Resolve(), e => Guard(next.Reject, () => { onRejected(e); next.Resolve(); }));
            return next;
        }

        public IPromise<T> Catch(Func<Exception, IPromise<T>> onRejected)
        {
            var next = new Promise<T>();
            Subscribe(next.Resolve, e => Guard(next.Reject, () => Follow(onRejected(e), next)));
            return next;
        }

        public IPromise<T> Finally(Action onComplete)
        {
            var next = new Promise<T>();
            Subscribe(v => Guard(next.Reject, () => { onComplete(); next.Resolve(v); }),
                e => Guard(next.Reject, () => { onComplete(); next.Reject(e); }));
            return next;
        }
    }

    /// <summary>A promise that settles without a value.</summary>
    public class Promise : PromiseBase<object>, IPromise
    {
        public void Resolve() { Settle(PromiseState.Resolved, null, null); }

        public void Reject(Exception ex) { Settle(PromiseState.Rejected, null, ex ?? new Exception("Rejected")); }

        public static IPromise Resolved()
        {
            var p = new Promise();
            p.Resolve();
            return p;
        }

        public IPromise Then(Action onResolved)
        {
            var next = new Promise();
            Subscribe(_ => Guard(next.Reject, () => { onResolved(); next.Resolve(); }), next.Reject);
            return next;
        }

        public IPromise<U> Then<U>(Func<IPromise<U>> onResolved)
        {
            var next = new Promise<U>();
            Subscribe(_ => Guard(next.Reject, () => Follow(onResolved(), next)), next.Reject);
            return next;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var next = new Promise();
            Subscribe(_ => Guard(next.Reject, () => Follow(onResolved(), next)), next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(_ => next.Resolve(), e => Guard(next.Reject, () => { onRejected(e); next.Resolve(); }));
            return next;
        }
    }
}

namespace RSG.Promises
{
    /// <summary>Keeps the namespace that some files import; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}
