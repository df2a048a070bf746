/* The real HTTP under WWW and UnityWebRequest: one request sent with HttpClient on a worker task
 * (file:// URLs and plain paths are read from disk). The frame loop polls done; the results are
 * written before done is set. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpCall
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private volatile bool done;
        public bool isDone => done;
        public bool networkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public byte[] data { get; private set; }

        /// <summary>Starts the request at once; timeoutSeconds 0 waits without limit.</summary>
        public HttpCall(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds)
        {
            var copy = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            Task.Run(() => Send(method, url, body, copy, timeoutSeconds));
        }

        private async Task Send(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url.Contains("://") ? null : url;
                if (path != null)
                {
                    if (File.Exists(path)) { data = File.ReadAllBytes(path); responseCode = 200; }
                    else Fail("Cannot open file " + path);
                    return;
                }
                using (var cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null) request.Content = new ByteArrayContent(body);
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    try
                    {
                        using (var response = await client.SendAsync(request, cts.Token))
                        {
                            data = await response.Content.ReadAsByteArrayAsync(cts.Token);
                            responseCode = (long)response.StatusCode;
                            if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                    catch (OperationCanceledException) { Fail("Request timeout"); }
                    catch (HttpRequestException e) { Fail(e.InnerException?.Message ?? e.Message); }
                }
            }
            catch (Exception e) { Fail(e.Message); }
            finally { done = true; }
        }

        private void Fail(string message) { networkError = true; error = message; data = null; responseCode = 0; }
    }
}
