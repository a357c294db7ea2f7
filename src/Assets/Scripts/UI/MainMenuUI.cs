/*
 * Treats each CanvasGroup under this object as a menu page and shows one at a time. Main button 0
 * loads the Crib level, buttons 1 and 2 open the page with that index, and button 3 of the
 * tracking or options page returns to page 0.
 */
using UnityEngine;

public class MainMenuUI : MonoBehaviour
{
    private CanvasGroup[] m_menus;

    void Start()
    {
        EnableMenu(0);
    }

    public void OnMainPress(int btnIndex)
    {
        switch(btnIndex)
        {
            case 0:
                LevelLoader.Instance.LoadLevel("Crib", 0f);
                break;
            case 1:
            case 2:
                EnableMenu(btnIndex);
                break;
            case 3:
                break;
        }
    }

    public void OnTrackingPress(int btnIndex)
    {
        switch(btnIndex)
        {
            case 0:
            case 1:
            case 2:
                break;
            case 3:
                EnableMenu(0);
                break;
        }
    }

    public void OnOptionsPress(int btnIndex)
    {
        switch(btnIndex)
        {
            case 0:
            case 1:
            case 2:
                break;
            case 3:
                EnableMenu(0);
                break;
        }
    }

    private void EnableMenu(int menuIndex)
    {
        if(m_menus == null || m_menus.Length == 0)
        {
            // Pages are collected lazily in hierarchy order, including any CanvasGroup on this
            // object itself, and that order sets the index each button refers to.
            m_menus = GetComponentsInChildren<CanvasGroup>();
        }

        for(int i = 0; i < m_menus.Length; i++)
        {
            SetCanvasGroupActive(m_menus[i], i == menuIndex);
        }
    }

    private void SetCanvasGroupActive(CanvasGroup cg, bool enable)
    {
        cg.alpha = enable ? 1 : 0;
        cg.interactable = enable;
        cg.blocksRaycasts = enable;
    }
}
