// Stand-in for UnityEngine.Networking.UnityWebRequest (2017 API: Send(), isNetworkError) and DownloadHandler.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_data = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(m_data); }
        }
    }

    /// <summary>The operation Send() returns: isDone once the response has arrived.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>Created by Get/Post; the request goes out on Send().</summary>
    public class UnityWebRequest : IDisposable
    {
        private readonly WWWForm m_form;
        private HttpTransfer m_transfer;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler();
        }

        private UnityWebRequest(string url, string method, WWWForm form) : this(url, method)
        {
            m_form = form;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST", formData ?? new WWWForm());
        }

        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_transfer != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent");
            }
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_transfer = HttpTransfer.Begin(url, method, m_form, transfer =>
            {
                if (downloadHandler != null)
                {
                    downloadHandler.m_data = transfer.Bytes;
                }
                operation.Complete();
            });
            return operation;
        }

        public bool isDone
        {
            get { return m_transfer != null && m_transfer.IsDone; }
        }

        /// <summary>True when no HTTP response came (no backend, refused, timed out).</summary>
        public bool isNetworkError
        {
            get { return isDone && m_transfer.NetworkError; }
        }

        /// <summary>
        /// Empty in this stub, whereas Unity's Dispose releases the request's native resources, so
        /// a disposed request here stays fully usable.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
