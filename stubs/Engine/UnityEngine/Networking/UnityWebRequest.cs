/* Stands in for UnityWebRequest: Get, or Post of a WWWForm, over real HTTP. SendWebRequest starts
 * the call on a worker task and returns an AsyncOperation that a coroutine can yield on; it is
 * done once the reply is in. timeout is in seconds (0: none). */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal HttpCall call;
        public byte[] data => call != null && call.isDone ? call.data : null;
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    /// <summary>Completes on the main thread when polled after the reply is in: through isDone,
    /// or each frame by the coroutine that yields it (it is also an IEnumerator for that).</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation, IEnumerator
    {
        public UnityWebRequest webRequest { get; internal set; }
        public new bool isDone { get { if (!base.isDone && webRequest.isDone) Complete(); return base.isDone; } }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !isDone;
        void IEnumerator.Reset() { }
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private byte[] body;
        private HttpCall call;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { body = formData.data };
            foreach (var h in formData.headers) request.headers[h.Key] = h.Value;
            return request;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            call = new HttpCall(method, url, body, headers, timeout);
            downloadHandler.call = call;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public bool isDone => call != null && call.isDone;
        public bool isNetworkError => isDone && call.networkError;
        public bool isHttpError => isDone && !call.networkError && call.responseCode >= 400;
        public string error => isDone ? call.error : null;
        public long responseCode => isDone ? call.responseCode : 0;

        public void Dispose() { }
    }
}
