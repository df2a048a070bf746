/* Stands in for the Facebook SDK (Facebook.Unity): Init succeeds at once, app events print one line
 * each, and sign-in answers "not logged in" (login is cancelled, Graph calls fail). */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        bool Cancelled { get; }
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult { }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public string TokenString { get; private set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Always false in this stub, unlike the SDK, where it tells whether a user is logged in.
        /// </summary>
        public static bool IsLoggedIn { get { return false; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { Debug.Log("[Facebook] ActivateApp"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("[Facebook] login: not logged in");
            // Every login answers cancelled with no token; the SDK shows a login dialog first.
            if (callback != null) callback(new Result(true, null));
        }

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, Dictionary<string, string> formData)
        {
            // Each Graph call fails here without sending a request, unlike the SDK.
            if (callback != null) callback(new Result(false, "not logged in"));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            var text = "";
            if (parameters != null) foreach (var p in parameters) text += " " + p.Key + "=" + p.Value;
            Debug.Log("[Facebook] " + logEvent + (valueToSum.HasValue ? " value=" + valueToSum.Value : "") + text);
        }

        private class Result : IGraphResult, ILoginResult
        {
            public Result(bool cancelled, string error) { Cancelled = cancelled; Error = error; }
            public bool Cancelled { get; private set; }
            public string Error { get; private set; }
            public IDictionary<string, object> ResultDictionary { get { return null; } }
            public string RawResult { get { return Error; } }
            public AccessToken AccessToken { get { return null; } }
        }
    }
}
