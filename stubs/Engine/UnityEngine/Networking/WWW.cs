/* Stands in for WWWForm (fields and files encoded as a urlencoded or multipart body) and WWW (a
 * GET, or a POST of a form, sent at once over real HTTP; a yield instruction that waits until
 * the reply is in). */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] value, string fileName, string mimeType)> parts = new List<(string, byte[], string, string)>();
        private readonly string boundary = "----form" + Guid.NewGuid().ToString("N");
        private bool hasFiles;

        public void AddField(string fieldName, string value) { parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null)); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            parts.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
            hasFiles = true;
        }

        /// <summary>A new dictionary on each call (changing it changes nothing), holding the
        /// Content-Type of data.</summary>
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = hasFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
        };

        /// <summary>The encoded body: key=value pairs joined by '&amp;', or multipart parts when a
        /// file was added.</summary>
        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                for (int i = 0; i < parts.Count; i++)
                {
                    var p = parts[i];
                    if (!hasFiles) { Write((i > 0 ? "&" : "") + Uri.EscapeDataString(p.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(p.value))); continue; }
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\"");
                    Write(p.fileName != null ? "; filename=\"" + p.fileName + "\"\r\nContent-Type: " + p.mimeType + "\r\n\r\n" : "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    body.Write(p.value, 0, p.value.Length);
                    Write("\r\n");
                }
                if (hasFiles) Write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpCall call;

        public WWW(string url) { call = new HttpCall("GET", url, null, null, 0); }
        public WWW(string url, WWWForm form) { call = new HttpCall("POST", url, form.data, form.headers, 0); }

        public override bool keepWaiting => !call.isDone;
        public bool isDone => call.isDone;
        /// <summary>Null on success, else the network error or the HTTP status line.</summary>
        public string error => call.isDone ? call.error : null;
        public byte[] bytes => call.isDone ? call.data ?? new byte[0] : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public void Dispose() { }
    }
}
