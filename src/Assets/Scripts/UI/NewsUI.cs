/*
 * Fetches a news header and body from the server, shows them, and colors the news button when the
 * header's date is later than the player's last recorded visit. Start loads the stored
 * last-activity time from PlayerPrefs, then requests both texts. The header callback parses its
 * date and sets the highlight, and UpdateActivity stores the current time and clears it.
 */
using System;
using System.Text.RegularExpressions;
using Assets.Scripts.Network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class NewsUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro m_header;

        [SerializeField]
        private TextMeshPro m_body;

        [SerializeField]
        private TextMeshProUGUI m_newsButton;

        /// <summary>
        /// Applied while news is newer than the last activity; otherwise the color captured from
        /// the button's colorer at Start is restored.
        /// </summary>
        [SerializeField]
        private Color m_colorOfNewNews = Color.red;

        private DateTime m_dateOfLastUpdate;
        private DateTime m_dateOfLastActivity;
        private Color m_startingColor;
        private Button.ButtonTextColorer m_buttonTextColorer;

        void Start()
        {
            m_buttonTextColorer = m_newsButton.gameObject.GetComponent<Button.ButtonTextColorer>();
            m_startingColor = m_buttonTextColorer.m_defaultColor;

            // Stored as a DateTime.ToBinary string. The default "0" yields DateTime.MinValue, so
            // on first run any parsed news date counts as new.
            m_dateOfLastActivity = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("DateOfLastActivity", "0")));

            CheckForNewsUpdates();
        }

        public void UpdateActivity()
        {
            m_dateOfLastActivity = DateTime.Now;

            PlayerPrefs.SetString("DateOfLastActivity", m_dateOfLastActivity.ToBinary().ToString());
            // Sets both the text color and the colorer's default color, so the two stay in
            // agreement.
            SetHighlightState(false);
        }
        #region Helpers
        private void CheckForNewsUpdates()
        {
            if (m_header != null)
                GameControl.Instance.ServerBridge.GetTextFromServer("http://api.news.example/v1/news_header.txt", WriteHeader);

            if (m_body != null)
                GameControl.Instance.ServerBridge.GetTextFromServer("http://api.news.example/v1/news_body.txt", WriteBody);
        }

        private void WriteHeader(string header)
        {
            if (m_header == null)
                return;

            m_header.text = header;
            ParseTime(header);
        }

        /// <summary>
        /// Everything after the first '|' is taken as the date. With no '|', IndexOf gives -1,
        /// pipeIndex becomes 0, and the whole header is parsed. The regex strips ordinal suffixes,
        /// so "21st" becomes "21" before DateTime.Parse.
        /// </summary>
        private void ParseTime(string header)
        {
            int pipeIndex = header.IndexOf("|") + 1;
            string dateToParse = string.Empty;

            for (int i = 0; i < header.Length - pipeIndex; i++)
                dateToParse += header[(i + pipeIndex)];

            string pattern = @"\b(\d+)(?:st|nd|rd|th)\b";    // Fun fact: \b means a word boundary which matches within the start and end of a word.
            Regex r = new Regex(pattern);
            m_dateOfLastUpdate = DateTime.Parse(string.Format("{0:MMMM,  d, yyyy}", r.Replace(dateToParse, "$1")));

            // Highlights only when the news date is strictly later than the stored activity time.
            SetHighlightState(m_dateOfLastUpdate > m_dateOfLastActivity ? true : false);
        }

        private void SetHighlightState(bool enable)
        {
            m_newsButton.color = enable ? m_colorOfNewNews : m_startingColor;
            m_buttonTextColorer.m_defaultColor = enable ? m_colorOfNewNews : m_startingColor;
        }

        private void WriteBody(string body)
        {
            if (m_body != null)
                m_body.text = body;
        }
        #endregion
    }
}
