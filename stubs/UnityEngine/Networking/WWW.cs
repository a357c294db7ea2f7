// Stand-in for UnityEngine.WWW and UnityEngine.WWWForm: real HTTP requests (see HttpTransfer), yielded by coroutines.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }
    }

    /// <summary>Starts on construction: GET, or POST of the form. A coroutine yielding it resumes once the response has arrived.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpTransfer m_transfer;
        private Texture2D m_texture;
        private AssetBundle m_assetBundle;

        public WWW(string url)
        {
            m_transfer = HttpTransfer.Begin(url, "GET", null);
        }

        public WWW(string url, WWWForm form)
        {
            m_transfer = HttpTransfer.Begin(url, form != null ? "POST" : "GET", form);
        }

        public override bool keepWaiting
        {
            get { return !m_transfer.IsDone; }
        }

        public string text
        {
            get { return m_transfer.IsDone ? Encoding.UTF8.GetString(m_transfer.Bytes) : string.Empty; }
        }

        /// <summary>A blank placeholder texture (images are not decoded).</summary>
        public Texture2D texture
        {
            get { return m_texture ?? (m_texture = new Texture2D(2, 2)); }
        }

        /// <summary>The bundle in the local file this WWW read; null for a missing file or a web url.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && m_transfer.IsDone && m_transfer.LocalPath != null && m_transfer.Error == null)
                {
                    m_assetBundle = AssetBundle.LoadFromFile(m_transfer.LocalPath);
                }
                return m_assetBundle;
            }
        }

        public void Dispose()
        {
        }
    }
}
