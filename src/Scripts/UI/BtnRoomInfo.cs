/*
 * A row in the spectator menu for one match. It shows player names, arena and mode from Photon
 * room custom properties, highlights while the pointer hovers, and opens the match details in
 * SpectatorMenuUI when clicked. SetBtnActive fills the row, and if this row is the one currently
 * selected in SpectatorMenuUI it refreshes the shown details.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class BtnRoomInfo: MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public PlaySfx m_sfxPlayer;
    public Image m_background;
    public Text[] m_info;
    public RoomInfo m_roomInfo;
    /// <summary>
    /// Stops repeated enter or exit events from re-tinting the background.
    /// </summary>
    private bool m_highlighted = false;

    public void OnPointerClick(PointerEventData eventData)
    {
        SpectatorMenuUI.Instance.ShowMatchInfo(this, m_roomInfo); 
        if (m_sfxPlayer != null)
        {
            m_sfxPlayer.PlaySfxNow();
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(m_background == null || m_highlighted)
        {
            return;
        }
        m_highlighted = true;
        m_background.color = Color.grey;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_background == null || !m_highlighted)
        {
            return;
        }
        m_highlighted = false;
        m_background.color = Color.white;
    }

    public void SetBtnActive(bool enable, RoomInfo roomInfo)
    {
        // A null room clears every text field and only sets visibility.
        if(roomInfo == null)
        {
            NullInfo();
            gameObject.SetActive(enable);
            return;
        }

        // P1 holds names separated by '/'. The first letter of each of the first two is
        // upper-cased, so "red/blue" becomes "Red" and "Blue".
        if (roomInfo.customProperties["P1"] != null)
        {
            string[] p1 = ((string)roomInfo.customProperties["P1"]).Split('/');
            if(p1.Length > 0)
            {
                if (p1[0].Length > 1)
                {
                    p1[0] = p1[0].Substring(0, 1).ToUpper() + p1[0].Substring(1);
                }
                else
                {
                    p1[0] = p1[0].ToUpper();
                }
            }

            if (p1.Length > 1)
            {
                if (p1[1].Length > 1)
                {
                    p1[1] = p1[1].Substring(0, 1).ToUpper() + p1[1].Substring(1);
                }
                else
                {
                    p1[1] = p1[1].ToUpper();
                }
            }

            // P2 is split the same way, and each part is cut at its first '-' before display, so
            // "abc-1" shows as "abc".
            string[] p2 = ((string)roomInfo.customProperties["P2"]).Split('/');

            // With a second name the text reads like "Red (abc) vs. Blue (def)"; otherwise it ends
            // after "vs. ".
            if (p1.Length > 1 && !string.IsNullOrEmpty(p1[1]))
            {
                m_info[0].text = string.Format("{0} ({1}) vs. {2} ({3})", p1[0], p2[0].Split('-')[0], p1.Length > 1 ? p1[1] : string.Empty, p1.Length > 1 ? p2[1].Split('-')[0] : string.Empty);
            }
            else
            {
                m_info[0].text = string.Format("{0} ({1}) vs. ", p1[0], p2[0].Split('-')[0]);
            }
        }
        else
        {
            m_info[0].text = "Couldn't retrieve player names";
        }

        // Inserts a space before every capital letter except the first character, so
        // "TempleOfOphidian" becomes "Temple Of Ophidian".
        Regex rex = new Regex("(?!^)(?=[A-Z])");
        string arena = (string)roomInfo.customProperties["C8"];
        m_info[1].text = rex.Replace(arena, " ");

        // C3 must hold a boxed int; 1 shows Competitive and any other value shows Friendly.
        m_info[2].text = ((int)roomInfo.customProperties["C3"] == 1) ? "Competitive" : "Friendly";
        m_roomInfo = roomInfo;

        gameObject.SetActive(enable);

        // IndexOf finds this row's position in the menu list. When it equals the selected index,
        // the details panel is refreshed with the new room.
        if(SpectatorMenuUI.Instance.ButtonIndex == SpectatorMenuUI.Instance.m_roomInfoBtns.IndexOf(this))
        {
            SpectatorMenuUI.Instance.ShowMatchInfo(this, m_roomInfo);
        }
    }

    private void NullInfo()
    {
        for(int i = 0; i < m_info.Length; i++)
        {
            m_info[i].text = string.Empty;
        }
    }
}
