// Stand-in for the game's own HTTP backend (network version, news, EULA database, match posts): a small local server;
// its EULA database is kept in <persistentDataPath>/Eula.json between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Backend
{
    /// <summary>
    /// Serves on a free loopback port what the game asks of its backend hosts:
    /// GET  .../&lt;file&gt;.txt                              the text file of that name (networkversion.txt, news_header.txt, news_body.txt, eula.txt)
    /// POST .../get_has_accepted_eula_from_database.php  form name[,id]: {"success":true} when accepted,
    ///                                                   else {"success":false,"error":1000,"message":...}
    /// POST .../post_name_and_time_to_database.php       form name[,id]: records name, id and time; {"success":true}
    /// POST .../matches                                  stores the posted form fields; answers "OK"
    /// GET  .../matches                                  the stored posts, one a line, url-encoded as posted
    /// Form fields are read from the body (application/x-www-form-urlencoded) and from the query string.
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        public const string UrlVariable = "WANDS_BACKEND_URL";
        public const int NotAcceptedError = 1000;
        public const int MissingNameError = 1001;

        private readonly HttpListener m_listener;
        private readonly object m_lock = new object();
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, EulaAcceptance> m_eula = new Dictionary<string, EulaAcceptance>(StringComparer.Ordinal);
        private readonly List<MatchPost> m_matches = new List<MatchPost>();

        /// <summary>Base url, e.g. http://127.0.0.1:5123 (no trailing slash).</summary>
        public string Url { get; private set; }
        public int Port { get; private set; }

        private static string EulaPath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "Eula.json"); }
        }

        /// <summary>The folder the texts are read from: &lt;AppContext.BaseDirectory&gt;/StreamingAssets/Backend.</summary>
        public static string DefaultTextFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Backend"); }
        }

        private BackendServer(HttpListener listener, int port, string textFolder)
        {
            m_listener = listener;
            Port = port;
            Url = "http://127.0.0.1:" + port;
            if (Directory.Exists(textFolder))
            {
                foreach (string file in Directory.GetFiles(textFolder))
                {
                    m_texts[Path.GetFileName(file)] = File.ReadAllText(file).TrimEnd('\r', '\n');
                }
            }
            if (File.Exists(EulaPath))
            {
                m_eula = JsonConvert.DeserializeObject<Dictionary<string, EulaAcceptance>>(File.ReadAllText(EulaPath));
            }
        }

        /// <summary>Starts serving on a free port of 127.0.0.1 and sets WANDS_BACKEND_URL to its base url.</summary>
        public static BackendServer Start(string textFolder = null)
        {
            for (int attempt = 0; ; attempt++)
            {
                int port = FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    if (attempt >= 5)
                    {
                        throw;
                    }
                    continue;
                }
                var server = new BackendServer(listener, port, textFolder ?? DefaultTextFolder);
                Environment.SetEnvironmentVariable(UrlVariable, server.Url);
                Task.Run(server.Serve);
                return server;
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Stops serving; clears WANDS_BACKEND_URL when it still names this server.</summary>
        public void Stop()
        {
            if (m_listener.IsListening)
            {
                m_listener.Close();
            }
            if (Environment.GetEnvironmentVariable(UrlVariable) == Url)
            {
                Environment.SetEnvironmentVariable(UrlVariable, null);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Sets (or with null removes) the text served under a file name, e.g. SetText("networkversion.txt", "v0.9").</summary>
        public void SetText(string name, string text)
        {
            lock (m_lock)
            {
                if (text == null)
                {
                    m_texts.Remove(name);
                }
                else
                {
                    m_texts[name] = text;
                }
            }
        }

        public string GetText(string name)
        {
            lock (m_lock)
            {
                string text;
                return m_texts.TryGetValue(name, out text) ? text : null;
            }
        }

        public bool HasAcceptedEula(string name)
        {
            lock (m_lock)
            {
                return name != null && m_eula.ContainsKey(name);
            }
        }

        /// <summary>Records an acceptance as the post endpoint does (e.g. to start a test past the EULA).</summary>
        public void AcceptEula(string name, string id = null)
        {
            lock (m_lock)
            {
                m_eula[name] = new EulaAcceptance(name, id, DateTime.UtcNow);
                File.WriteAllText(EulaPath, JsonConvert.SerializeObject(m_eula));
            }
        }

        public IReadOnlyList<MatchPost> MatchPosts
        {
            get { lock (m_lock) { return m_matches.ToList(); } }
        }

        private async Task Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;     // listener closed
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    TryRespond(context, 500, "Server error: " + e.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var fields = ParseForm(request.Url.Query.TrimStart('?'));
            bool isForm = request.ContentType == null || request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
            if (isForm)
            {
                foreach (var pair in ParseForm(body))
                {
                    fields[pair.Key] = pair.Value;
                }
            }
            string resource = request.Url.AbsolutePath.TrimEnd('/');
            resource = resource.Substring(resource.LastIndexOf('/') + 1).ToLowerInvariant();
            string name;
            fields.TryGetValue("name", out name);
            string id;
            fields.TryGetValue("id", out id);

            switch (resource)
            {
                case "get_has_accepted_eula_from_database.php":
                    if (string.IsNullOrEmpty(name))
                    {
                        Respond(context, 200, Failure(MissingNameError, "No name given"));
                    }
                    else if (HasAcceptedEula(name))
                    {
                        Respond(context, 200, "{\"success\":true}");
                    }
                    else
                    {
                        Respond(context, 200, Failure(NotAcceptedError, "The EULA has not been accepted by this name"));
                    }
                    return;

                case "post_name_and_time_to_database.php":
                    if (string.IsNullOrEmpty(name))
                    {
                        Respond(context, 200, Failure(MissingNameError, "No name given"));
                        return;
                    }
                    AcceptEula(name, id);
                    Respond(context, 200, "{\"success\":true}");
                    return;

                case "matches":
                    if (request.HttpMethod == "POST")
                    {
                        lock (m_lock)
                        {
                            m_matches.Add(new MatchPost(DateTime.UtcNow, fields, isForm ? body : string.Empty));
                        }
                        Respond(context, 200, "OK");
                    }
                    else
                    {
                        Respond(context, 200, string.Join("\n", MatchPosts.Select(m => m.Body)));
                    }
                    return;
            }

            string text = GetText(resource);
            if (text == null)
            {
                Respond(context, 404, "Not found: " + request.Url.AbsolutePath);
            }
            else
            {
                Respond(context, 200, text);
            }
        }

        private static string Failure(int error, string message)
        {
            return "{\"success\":false,\"error\":" + error + ",\"message\":\"" + message + "\"}";
        }

        private static Dictionary<string, string> ParseForm(string encoded)
        {
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string part in encoded.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                fields[Unescape(key)] = Unescape(value);
            }
            return fields;
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static void Respond(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void TryRespond(HttpListenerContext context, int status, string text)
        {
            try
            {
                Respond(context, status, text);
            }
            catch (Exception)
            {
            }
        }
    }

    public sealed class EulaAcceptance
    {
        public string Name { get; private set; }
        public string Id { get; private set; }
        public DateTime TimeUtc { get; private set; }

        public EulaAcceptance(string name, string id, DateTime timeUtc)
        {
            Name = name;
            Id = id;
            TimeUtc = timeUtc;
        }
    }

    public sealed class MatchPost
    {
        public DateTime TimeUtc { get; private set; }
        public IReadOnlyDictionary<string, string> Fields { get; private set; }
        /// <summary>The form as posted (url-encoded), e.g. "Players=abc".</summary>
        public string Body { get; private set; }

        public MatchPost(DateTime timeUtc, IReadOnlyDictionary<string, string> fields, string body)
        {
            TimeUtc = timeUtc;
            Fields = fields;
            Body = body;
        }
    }
}
