/*
 * Shows, scrolls and hides the EULA text. EnableEula fades to black, swaps and moves the
 * configured scene objects, records the text's scroll limits, sizes the scrollbar, enables input
 * and fades back in. DisableEula undoes the object changes under a second fade. ScrollDown and
 * ScrollUp only change a speed and a short-lived bonus; each frame Update turns those into text
 * movement, clamps it between the recorded limits and places the scrollbar to match.
 */
using Assets.Scripts.UI.SpellSelection;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class EulaUiController : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] m_setActiveFalseOnShowEula;
        [SerializeField]
        private GameObject[] m_setActiveTrueOnShowEula;
        [SerializeField]
        private GameObject[] m_moveUpOnShowEula;
        [SerializeField]
        private GameObject[] m_moveBackOnShowEula;
        [SerializeField]
        private TMPro.TextMeshPro m_text;
        [SerializeField]
        private GameObject m_scrollbar;
        [SerializeField]
        private RadialElement_Rotate m_star;
        [SerializeField]
        private LoadSfx m_loadSfx;

        /// <summary>
        /// Stays off until DisplayEula has recorded the scroll limits; Update does nothing while it
        /// is false.
        /// </summary>
        public bool AcceptInput { get; private set; }
        private float m_scrollSpeed;
        private float m_textTopPosition;
        private float m_textBottomPosition;
        private float m_scrollbarTopPosition;
        private float m_scrollbarBottomPosition;
        /// <summary>
        /// Extra speed that builds while scroll input is held; it is clamped to ±3 and decays by 1
        /// per second in Update.
        /// </summary>
        private float m_scrollBonus;

        /// <summary>
        /// World-space height of the visible text area, subtracted from the text's full height to
        /// get how far it can scroll.
        /// </summary>
        private const float ViewHeight = 6.5f;
        private const float MaxScrollSpeed = 25f;

        private void Update()
        {
            if(!AcceptInput)
            {
                return;
            }

            // Holding ScrollDown adds 3·Δt per call while this removes 1·Δt per frame, so the
            // bonus grows by about 2 per second and reaches its cap of 3 after about 1.5 s.
            m_scrollBonus = Mathf.MoveTowards(m_scrollBonus, 0, Time.deltaTime);

            m_scrollSpeed = Mathf.Lerp(m_scrollSpeed, 0, Time.deltaTime * 2f);
            Vector3 textPosition = m_text.transform.position;
            // Positive speed moves the text up to reveal later lines. The position is then clamped
            // so it never goes below its start or above m_textBottomPosition, and the speed is
            // zeroed at either end.
            textPosition.y += (m_scrollSpeed + m_scrollBonus) * Time.deltaTime;

            if (textPosition.y < m_textTopPosition)
            {
                m_scrollSpeed = 0;
                textPosition.y = m_textTopPosition;
            }
            else if (textPosition.y > m_textBottomPosition)
            {
                m_scrollSpeed = 0;
                textPosition.y = m_textBottomPosition;
            }

            m_text.transform.position = textPosition;
            // The fraction of the scroll range travelled is 0 at the top limit and 1 at the
            // bottom. It moves the scrollbar down from its start by up to
            // (m_scrollbarBottomPosition - m_scrollbarTopPosition).
            m_scrollbar.transform.position = new Vector3(m_scrollbar.transform.position.x, m_scrollbarTopPosition - (m_scrollbarBottomPosition - m_scrollbarTopPosition) * ((m_text.transform.position.y - m_textTopPosition) / (m_textBottomPosition - m_textTopPosition)), m_scrollbar.transform.position.z);
        }

        private IEnumerator DisplayEula()
        {
            yield return new WaitForSeconds(1.5f);
            FadeHandler.Instance.FadeOut(0.75f, Color.black);
            m_loadSfx.ToggleLoadSource(false, 0f);

            // Objects are swapped and moved only after the fade to black finishes, so the change
            // happens out of view.
            while (FadeHandler.Instance.IsFading)
            {
                yield return null;
            }

            for (int i = 0; i < m_setActiveFalseOnShowEula.Length; i++)
            {
                m_setActiveFalseOnShowEula[i].SetActive(false);
            }

            for (int i = 0; i < m_setActiveTrueOnShowEula.Length; i++)
            {
                m_setActiveTrueOnShowEula[i].SetActive(true);
            }

            for (int i = 0; i < m_moveUpOnShowEula.Length; i++)
            {
                m_moveUpOnShowEula[i].transform.position += new Vector3(0, 2f, 0);
            }

            for (int i = 0; i < m_moveBackOnShowEula.Length; i++)
            {
                m_moveBackOnShowEula[i].transform.position -= new Vector3(0, 0, 3f);
            }

            m_star.enabled = false;
            // The limits are read after the objects above are moved, so they match the new layout;
            // the bottom limit is the start plus the text's scaled height less ViewHeight.
            m_textTopPosition = m_text.transform.position.y;
            m_textBottomPosition = m_text.transform.position.y + m_text.GetComponent<RectTransform>().rect.height * m_text.transform.localScale.y - ViewHeight;
            // Must run after the text limits are set because it reads m_textBottomPosition.
            CalculateScrollbarPositionAndScale();
            AcceptInput = true;

            yield return new WaitForSeconds(0.5f);
            FadeHandler.Instance.FadeIn(0.75f);
        }

        /// <summary>
        /// Reverses every change made by DisplayEula behind a fade to black, then turns the load
        /// sound back on and fades in.
        /// </summary>
        private IEnumerator HideEula()
        {
            FadeHandler.Instance.FadeOut(0.75f, Color.black);

            while (FadeHandler.Instance.IsFading)
            {
                yield return null;
            }

            for (int i = 0; i < m_setActiveFalseOnShowEula.Length; i++)
            {
                m_setActiveFalseOnShowEula[i].SetActive(true);
            }

            for (int i = 0; i < m_setActiveTrueOnShowEula.Length; i++)
            {
                m_setActiveTrueOnShowEula[i].SetActive(false);
            }

            for (int i = 0; i < m_moveUpOnShowEula.Length; i++)
            {
                m_moveUpOnShowEula[i].transform.position -= new Vector3(0, 2f, 0);
            }

            for (int i = 0; i < m_moveBackOnShowEula.Length; i++)
            {
                m_moveBackOnShowEula[i].transform.position += new Vector3(0, 0, 3f);
            }

            m_star.enabled = true;

            yield return new WaitForSeconds(0.25f);
            m_loadSfx.ToggleLoadSource(true, 0f);
            FadeHandler.Instance.FadeIn(0.75f);
        }

        private void CalculateScrollbarPositionAndScale()
        {
            Rect scrollbarWindow = m_scrollbar.GetComponent<RectTransform>().rect;
            float scrollbarHeight = scrollbarWindow.height;
            m_scrollbarTopPosition = m_scrollbar.transform.position.y;
            // The thumb height is the window height divided by m_textBottomPosition over that
            // height, with the divisor at least 1. For example, a window height of 4 and a bottom
            // of 12 give a thumb of 4/3 and a travel of 8/3, while any bottom of 4 or less keeps
            // the full height and no travel.
            m_scrollbar.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollbarWindow.width, scrollbarHeight / Mathf.Max(1f, m_textBottomPosition / scrollbarHeight));
            // Reads rect.height after the resize, so the bottom limit is the start plus the window
            // height minus the new thumb height.
            m_scrollbarBottomPosition = m_scrollbarTopPosition + scrollbarHeight - m_scrollbar.GetComponent<RectTransform>().rect.height;
        }

        public void EnableEula()
        {
            StartCoroutine(DisplayEula());
        }

        public void DisableEula()
        {
            StartCoroutine(HideEula());
        }

        public void ScrollDown(float scale)
        {
            // Each call nudges the bonus by 3·Δt toward positive and pulls the speed toward +25 by
            // the given Lerp factor; ScrollUp mirrors this toward negative values.
            m_scrollBonus += Time.deltaTime * 3f;
            m_scrollBonus = Mathf.Clamp(m_scrollBonus, -3f, 3f);
            m_scrollSpeed = Mathf.Lerp(m_scrollSpeed, MaxScrollSpeed, scale);
        }

        public void ScrollUp(float scale)
        {
            m_scrollBonus -= Time.deltaTime * 3f;
            m_scrollBonus = Mathf.Clamp(m_scrollBonus, -3f, 3f);
            m_scrollSpeed = Mathf.Lerp(m_scrollSpeed, -MaxScrollSpeed, scale);
        }
    }
}
