/*
 * Lays out a list of buttons vertically on Start, using the authored heights of the first and last
 * buttons as the extent. Only buttons whose ShouldBeEnabled is true are activated and moved. They
 * are placed from the top down, from the bottom up, or centred between the two ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class ButtonSorter : MonoBehaviour
    {
        private enum ButtonSortType
        {
            TopDown,
            Center,
            Scaled,
            BottomUp
        }

        [SerializeField]
        private List<BtnOptions> m_buttons;
        [SerializeField]
        private ButtonSortType m_buttonSortType = ButtonSortType.TopDown;
        private float m_spacing;

        private void Start()
        {
            if(m_buttons == null || m_buttons.Count == 0)
            {
                return;
            }

            float topPosition = m_buttons.First().GetComponent<RectTransform>().localPosition.y;
            float bottomPosition = m_buttons.Last().GetComponent<RectTransform>().localPosition.y;
            int numberofButtons = m_buttons.Count;

            if (m_buttonSortType == ButtonSortType.Scaled)
            {
                numberofButtons = m_buttons.Where(a => a.ShouldBeEnabled).Count();
                if (numberofButtons == 0)
                {
                    return;
                }
            }

            // Spacing spreads the authored extent over the counted buttons; e.g. top 100, bottom
            // -100 and 5 buttons give 50, while Scaled with 3 of 5 enabled gives 100, so the
            // enabled ones still fill the whole extent. A single button divides by 1.
            m_spacing = Mathf.Abs(bottomPosition - topPosition) / (numberofButtons > 1 ? numberofButtons -1 : 1);

            List<BtnOptions> buttonList = m_buttons.Where(a => a.ShouldBeEnabled).ToList();

            switch (m_buttonSortType)
            {
                case ButtonSortType.TopDown:
                case ButtonSortType.Scaled:
                    Sort(topPosition, buttonList, false);
                    break;
                case ButtonSortType.Center:
                    CenterSort(bottomPosition, topPosition, buttonList);
                    break;
                case ButtonSortType.BottomUp:
                    Sort(bottomPosition, buttonList, true);
                    break;
            }
        }

        private void Sort(float position, List<BtnOptions> buttons, bool up)
        {
            if (up)
            {
                buttons.Reverse();
            }

            // Starting at -1 gives the first button offset 0, so it sits exactly on the start
            // position. For BottomUp the list was reversed, so the last button lands at the bottom
            // and later ones step upward.
            short count = -1;
            foreach (BtnOptions button in buttons)
            {
                button.gameObject.SetActive(true);
                button.GetComponent<RectTransform>().localPosition = new Vector3(0, position + (++count) * m_spacing * (up ? 1 : -1), 0);
            }
        }

        private void CenterSort(float bottomPosition, float topPosition, List<BtnOptions> buttons)
        {
            // Raises the start above the midpoint by half the stack's height so the stack is
            // centred; e.g. ends 100 and -100, spacing 50 and 3 buttons give positions 50, 0 and
            // -50.
            float centerPosition = Mathf.Lerp(bottomPosition, topPosition, 0.5f);
            float top = centerPosition + m_spacing * (buttons.Count - 1) * 0.5f;
            Sort(top, buttons, false);
        }
    }
}
