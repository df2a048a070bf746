using System;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Tools.Extensions
{
    public static class PromiseExtensions
    {
        public static Promise<T> ThenInMainThread<T>(this IPromise<T> promise, Action<T> func)
        {
            var prm = new Promise<T>();
            promise.Then((v) =>
            {
                MainThreadExecutor.ExecuteInUpdate(() => { func.Invoke(v); prm.Resolve(v); });
            }).Catch((err) => { prm.Reject(err); }).Done();
            return prm;
        }

        /// <summary>
        /// Calling .Done() on the return value is the presented approach to handle exceptions.
        /// Asure that in the end, .Done will be called or the exception will be handled.
        /// This applies to the initial Promise too.
        /// </summary>
        /// <typeparam name="T2"> The result of the callback</typeparam>
        /// <typeparam name="T1">The parameter of the callback</typeparam>
        /// <param name="promise">Initial promise</param>
        /// <param name="func">the function to execute in the main thread</param>
        /// <returns>a Promise with the result of the callback</returns>
        public static Promise<T2> ThenInMainThread<T1, T2>(this IPromise<T1> promise, Func<T1, IPromise<T2>> func)
        {
            var prm = new Promise<T2>();
            promise.Then((v) =>
            {
                MainThreadExecutor.ExecuteInUpdate(() =>
                {
                    func.Invoke(v).Then(r => { prm.Resolve(r); }).Catch(err => { prm.Reject(err); });
                });
            }).Catch(err => { prm.Reject(err); });
            return prm;
        }

        /// <summary>
        /// Calling .Done() on the return value is the presented approach to handle exceptions.
        /// Asure that in the end, .Done will be called or the exception will be handled.
        /// This applies to the initial Promise too.
        /// </summary>
        /// <typeparam name="T2"> The result of the callback</typeparam>
        /// <param name="promise">Initial promise</param>
        /// <param name="func">the function to execute in the main thread</param>
        /// <returns>a Promise with the result of the callback</returns>
        public static Promise<T2> ThenInMainThread<T2>(this IPromise promise, Func<IPromise<T2>> func)
        {
            var prm = new Promise<T2>();
            promise.Then(() =>
            {
                MainThreadExecutor.ExecuteInUpdate(() =>
                {
                    func.Invoke().Then(r => { prm.Resolve(r); }).Catch(err => { prm.Reject(err); });
                });
            }).Catch(err => { prm.Reject(err); });
            return prm;
        }

        public static Promise<T> CatchInMainThread<T>(this IPromise<T> promise, Action<Exception> func)
        {
            var prm = new Promise<T>();
            promise.Then((u) =>
            {
                prm.Resolve(u);
            }).Catch((err) =>
            {
                MainThreadExecutor.ExecuteInLateUpdate(() => { func.Invoke(err); prm.Reject(err); });
            }).Done();
            return prm;
        }

        public static IPromise<T> FinallyInMainThread<T>(this IPromise<T> promise, Action func)
        {
            return promise.Finally(() => { MainThreadExecutor.ExecuteInUpdate(func); });
        }
    }
}
