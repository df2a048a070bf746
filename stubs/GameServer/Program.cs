/*
 * The stand-in of the game's server: an HttpListener on http://127.0.0.1:<port> that reads the form
 * fields the SDK posts (url-encoded or multipart, a file in the field "file") and answers each route
 * with {status, data, errors}. Program.Main runs it until standard input closes or Ctrl+C.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServerStub
{
	/// <summary>
	/// Main takes the port and seed folder from the arguments or the environment, builds a
	/// GameServer, and blocks until Ctrl+C or the end of standard input sets a shared event;
	/// leaving the using block then disposes the server, which stops its listener. Start opens the
	/// HttpListener and runs Loop on a background thread, which hands each accepted context to the
	/// thread pool for Serve. Serve answers a GET under /media/ with the matching upload's bytes,
	/// or BlankPng when there is none. Any other request goes through ReadRequest, which copies the
	/// query-string fields and then the body fields over them, parsed as multipart, JSON or
	/// url-encoded text. The user lookup and the route handler run inside lock (this), so handlers
	/// touch the server's state one at a time. An ApiError keeps its code, any other exception gets
	/// code -1 and is logged, and both give status 0.
	/// </summary>
	public static class Program
	{
		/// <summary>Arguments: [port] [seedDir]; else GAME_SERVER_PORT / GAME_SERVER_SEED_DIR; port 3000 by default.</summary>
		public static int Main(string[] args)
		{
			string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			int port = 3000;
			if (!string.IsNullOrEmpty(portText) && !int.TryParse(portText, out port))
			{
				Console.Error.WriteLine("usage: GameServer [port] [seedDir]");
				return 2;
			}
			string seedDir = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_SEED_DIR");

			using (GameServer server = new GameServer(port, seedDir) { Verbose = true })
			{
				ManualResetEventSlim stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				server.Start();
				Console.WriteLine("Game server stand-in listening on " + server.Url);
				new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
				stop.Wait();
			}
			return 0;
		}
	}

	/// <summary>A refused request: the reply gets status 0 and this code and message.</summary>
	public sealed class ApiError : Exception
	{
		public readonly int Code;
		public ApiError(int code, string message) : base(message) { Code = code; }
	}

	/// <summary>The file of a multipart post.</summary>
	sealed class Upload
	{
		public string Name, Type;
		public byte[] Bytes;
	}

	/// <summary>One request: route, form fields, optional file and the user it comes from.</summary>
	sealed class Req
	{
		public string Route;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();
		public Upload File;
		public User User;

		public string S(string key, string def = null) => Fields.TryGetValue(key, out string v) && v != null ? v : def;
		public string Need(string key) => string.IsNullOrEmpty(S(key)) ? throw new ApiError(100, "Missing field " + key) : S(key);
		public int I(string key, int def = 0) => double.TryParse(S(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : def;
		public bool B(string key, bool def = false) { string s = S(key); return s == null ? def : s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase); }
		public JsonNode J(string key) => GameServer.Parse(S(key));
	}

	/// <summary>The server. new GameServer(port).Start() listens; Dispose() stops it. Url has no trailing slash.</summary>
	public sealed partial class GameServer : IDisposable
	{
		static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
		readonly HttpListener listener = new HttpListener();
		bool disposed;

		public GameServer(int port = 3000, string seedDir = null, string host = "127.0.0.1")
		{
			Port = port;
			Url = "http://" + host + ":" + port;
			listener.Prefixes.Add(Url + "/");
			Seed(seedDir);
			BuildRoutes();
		}

		public int Port { get; }
		public string Url { get; }
		/// <summary>Prints one line per request.</summary>
		public bool Verbose { get; set; }

		/// <summary>A loopback address (127.0.0.x) whose given port is free now, for tests: the client's LOCAL
		/// environment always uses port 3000, so a test server differs from a running one by its address.</summary>
		public static string FreeLoopbackHost(int port = 3000)
		{
			for (int x = new Random().Next(2, 250); ; x = x % 250 + 2)
			{
				try
				{
					TcpListener l = new TcpListener(IPAddress.Parse("127.0.0." + x), port);
					l.Start();
					l.Stop();
					return "127.0.0." + x;
				}
				catch (SocketException) { }
			}
		}

		public void Start()
		{
			listener.Start();
			new Thread(Loop) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
		}

		void Loop()
		{
			while (!disposed)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
			byte[] bytes;
			string type = "application/json";
			int status = 1;
			if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/media/"))
			{
				lock (this) { bytes = media.TryGetValue(path.Substring(7), out Upload f) ? f.Bytes : BlankPng; type = f?.Type ?? "image/png"; }
			}
			else
			{
				JsonObject reply = new JsonObject { ["status"] = 1, ["data"] = null, ["errors"] = new JsonArray() };
				try
				{
					Req req = ReadRequest(ctx.Request, path);
					lock (this)
					{
						req.User = ResolveUser(req);
						if (!routes.TryGetValue(path, out Func<Req, JsonNode> handler)) throw new ApiError(404, "Unknown route " + path);
						reply["data"] = handler(req) ?? new JsonObject();
					}
				}
				catch (Exception e)
				{
					ApiError error = e as ApiError ?? new ApiError(-1, e.Message);
					status = 0;
					reply["status"] = 0;
					reply["errors"] = new JsonArray(new JsonObject { ["code"] = error.Code, ["message"] = error.Message });
					if (!(e is ApiError)) Console.Error.WriteLine(e);
				}
				bytes = Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOut));
			}
			if (Verbose) Console.WriteLine(ctx.Request.HttpMethod + " " + path + " -> " + status);
			try
			{
				ctx.Response.ContentType = type;
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception) { }
		}

		#region Form parsing
		static Req ReadRequest(HttpListenerRequest rq, string path)
		{
			Req req = new Req { Route = path };
			foreach (string key in rq.QueryString.AllKeys)
				if (key != null) req.Fields[key] = rq.QueryString[key];
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				rq.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string type = rq.ContentType ?? "";
			string text = Encoding.UTF8.GetString(body);
			if (type.Contains("multipart/"))
			{
				Match m = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
				string boundary = m.Success ? m.Groups[1].Value : text.StartsWith("--") ? text.Substring(2, text.IndexOf('\r') - 2) : "";
				ParseMultipart(body, boundary, req);
			}
			else if (type.Contains("json") && Parse(text) is JsonObject json)
			{
				foreach (KeyValuePair<string, JsonNode> kv in json) req.Fields[kv.Key] = Str(kv.Value);
			}
			else
			{
				foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
					req.Fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			return req;
		}

		static void ParseMultipart(byte[] body, string boundary, Req req)
		{
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			int pos = IndexOf(body, delimiter, 0);
			while (pos >= 0)
			{
				pos += delimiter.Length;
				if (pos + 1 >= body.Length || (body[pos] == '-' && body[pos + 1] == '-')) return;
				int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), pos);
				int next = headerEnd < 0 ? -1 : IndexOf(body, delimiter, headerEnd + 4);
				if (next < 0) return;
				string headers = Encoding.UTF8.GetString(body, pos, headerEnd - pos);
				byte[] content = body.AsSpan(headerEnd + 4, Math.Max(0, next - 2 - headerEnd - 4)).ToArray();
				string name = HeaderParam(headers, "name"), file = HeaderParam(headers, "filename");
				if (file != null || name == "file")
				{
					Match t = Regex.Match(headers, @"Content-Type:\s*([^\r\n]+)", RegexOptions.IgnoreCase);
					req.File = new Upload { Name = file ?? "file", Type = t.Success ? t.Groups[1].Value.Trim() : "application/octet-stream", Bytes = content };
				}
				else if (name != null) req.Fields[name] = Encoding.UTF8.GetString(content);
				pos = next;
			}
		}

		static string HeaderParam(string headers, string key)
		{
			Match m = Regex.Match(headers, @"\b" + key + @"\*?=(?:""([^""]*)""|([^;\r\n]*))", RegexOptions.IgnoreCase);
			return !m.Success ? null : m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim();
		}

		static int IndexOf(byte[] data, byte[] what, int from)
		{
			int i = from >= data.Length ? -1 : data.AsSpan(from).IndexOf(what);
			return i < 0 ? -1 : i + from;
		}
		#endregion

		#region JSON helpers
		/// <summary>A field value as JSON: objects, arrays, numbers, booleans and null parse; any other text is a string.</summary>
		public static JsonNode Parse(string text)
		{
			if (text == null) return null;
			string t = text.Trim();
			if (t.Length > 0 && (t[0] == '{' || t[0] == '[' || t[0] == '-' || char.IsDigit(t[0]) || t == "true" || t == "false" || t == "null"))
			{
				try { return JsonNode.Parse(t); }
				catch (JsonException) { }
			}
			return JsonValue.Create(text);
		}

		static string Str(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();

		static int Int(JsonNode n)
		{
			if (n is JsonValue v)
			{
				if (v.TryGetValue(out int i)) return i;
				if (v.TryGetValue(out double d)) return (int)d;
				if (v.TryGetValue(out bool b)) return b ? 1 : 0;
				if (v.TryGetValue(out string s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
			}
			return 0;
		}

		static bool Bool(JsonNode n) => n is JsonValue v && (v.TryGetValue(out bool b) ? b : v.TryGetValue(out string s) ? s == "true" || s == "1" : Int(n) != 0);

		static JsonNode Clone(JsonNode n) => n?.DeepClone();
		#endregion
	}
}
