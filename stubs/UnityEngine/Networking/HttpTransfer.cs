// Stand-in for Unity's web transport under WWW/UnityWebRequest: real HTTP to the backend named by WANDS_BACKEND_URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One request. http(s) urls keep their path and query and go to the base url in WANDS_BACKEND_URL
    /// (unset: fails at once); file paths are read from disk. The work runs off the frame loop; a finished
    /// transfer is marked done at the start of a later frame (EngineLoop.FrameStarted).
    /// </summary>
    internal sealed class HttpTransfer
    {
        /// <summary>
        /// Requests give up after 30 seconds here, while a UnityWebRequest by default has no
        /// timeout.
        /// </summary>
        private static readonly HttpClient sm_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly List<HttpTransfer> sm_pending = new List<HttpTransfer>();
        private static bool sm_hooked;

        private Task<Result> m_task;
        private Action<HttpTransfer> m_onDone;

        public string Url { get; private set; }
        public string LocalPath { get; private set; }
        public bool IsDone { get; private set; }
        public bool NetworkError { get; private set; }
        public string Error { get; private set; }
        public long ResponseCode { get; private set; }
        public byte[] Bytes { get; private set; } = new byte[0];

        public static HttpTransfer Begin(string url, string method, WWWForm form, Action<HttpTransfer> onDone = null)
        {
            var transfer = new HttpTransfer { Url = url, m_onDone = onDone };
            string localPath = ToLocalPath(url);
            if (localPath != null)
            {
                transfer.LocalPath = localPath;
                transfer.m_task = ReadFile(localPath);
            }
            else
            {
                string target = ToBackend(url);
                if (target == null)
                {
                    transfer.Finish(true, 0, "Cannot resolve destination host: WANDS_BACKEND_URL is not set (request to " + url + ")", null);
                    return transfer;
                }
                transfer.m_task = Fetch(target, method, form);
            }
            lock (sm_pending)
            {
                if (!sm_hooked)
                {
                    sm_hooked = true;
                    EngineLoop.FrameStarted += DeliverFinished;
                    EngineLoop.Resetting += () => { lock (sm_pending) { sm_pending.Clear(); } };
                }
                sm_pending.Add(transfer);
            }
            return transfer;
        }

        /// <summary>Blocks the caller (never the loop itself) until every pending transfer has finished or the time is up.</summary>
        public static bool WaitAll(int millisecondsTimeout)
        {
            Task[] tasks;
            lock (sm_pending)
            {
                tasks = sm_pending.Select(t => (Task)t.m_task).ToArray();
            }
            try
            {
                return Task.WaitAll(tasks, millisecondsTimeout);
            }
            catch (AggregateException)
            {
                return true;    // a faulted transfer has finished too; its error shows on delivery
            }
        }

        private static void DeliverFinished()
        {
            List<HttpTransfer> finished;
            lock (sm_pending)
            {
                finished = sm_pending.Where(t => t.m_task.IsCompleted).ToList();
                sm_pending.RemoveAll(finished.Contains);
            }
            foreach (HttpTransfer transfer in finished)
            {
                if (transfer.m_task.IsCompletedSuccessfully)
                {
                    Result r = transfer.m_task.Result;
                    transfer.Finish(r.NetworkError, r.Code, r.Error, r.Bytes);
                }
                else
                {
                    Exception e = transfer.m_task.Exception?.GetBaseException();
                    transfer.Finish(true, 0, e != null ? e.Message : "Request cancelled", null);
                }
            }
        }

        private void Finish(bool networkError, long code, string error, byte[] bytes)
        {
            NetworkError = networkError;
            ResponseCode = code;
            Error = error;
            Bytes = bytes ?? new byte[0];
            IsDone = true;
            m_onDone?.Invoke(this);
        }

        private static async Task<Result> Fetch(string target, string method, WWWForm form)
        {
            var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (form != null)
            {
                message.Content = new FormUrlEncodedContent(form.Fields);
            }
            try
            {
                using (HttpResponseMessage response = await sm_client.SendAsync(message).ConfigureAwait(false))
                {
                    var result = new Result { Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) };
                    result.Code = (long)response.StatusCode;
                    result.Error = response.IsSuccessStatusCode ? null : result.Code + " " + response.ReasonPhrase;
                    return result;
                }
            }
            catch (Exception e)
            {
                return new Result { NetworkError = true, Error = e.GetBaseException().Message };
            }
        }

        private static async Task<Result> ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                return new Result { NetworkError = true, Error = "Couldn't open file " + path };
            }
            return new Result { Code = 200, Bytes = await File.ReadAllBytesAsync(path).ConfigureAwait(false) };
        }

        private sealed class Result
        {
            public bool NetworkError;
            public long Code;
            public string Error;
            public byte[] Bytes;
        }

        private static string ToLocalPath(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return url ?? string.Empty;     // a relative path: a file
            }
            return uri.IsFile ? uri.LocalPath : null;
        }

        private static string ToBackend(string url)
        {
            string backend = Environment.GetEnvironmentVariable("WANDS_BACKEND_URL");
            if (string.IsNullOrEmpty(backend))
            {
                return null;
            }
            return backend.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }

    /// <summary>Not Unity's: lets a host or test see and wait for web requests in flight (their completion still shows on the next frame).</summary>
    public static class WebRequests
    {
        public static bool WaitAll(int millisecondsTimeout = 5000)
        {
            return HttpTransfer.WaitAll(millisecondsTimeout);
        }
    }
}
